/*
 * Fallback rule check for entity types without their own rule class; with no cases, every rule
 * name returns false.
 */
using CalroTec.Models;
using System.Collections.Generic;
using Dapper;
using CalroTec.DataAccess;

namespace CalroTec.Logic.Rules
{
    class CustomRules
    {
        public bool CheckRule(ConnectionInfo connectionInfo, string rule, IDictionary<string, object> keys)
        {
            switch (rule)
            {
                default:
                    return false;
            }
        }
    }
}
