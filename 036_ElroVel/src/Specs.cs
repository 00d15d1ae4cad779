/*
 * Wraps the list of Spec objects that the spec engines fill and write out; the list is created
 * empty on construction, so it is non-null unless the setter replaces it.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace ElroVel
{
    public class Specs
    {
        Database theConnection;
        List<Spec> theSpecList;

        public Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        public List<Spec> TheSpecList
        {
            get { return theSpecList; }
            set { theSpecList = value; }
        }

        public Specs()
        {
            theSpecList = new List<Spec>();
        }
    }
}
