/*
 * Turns validation errors into name and message pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class SampleDetailsSaveConverter
    {
        public static IEnumerable<Tuple<string, string>> ToTuple(this IEnumerable<EntityValidationModel> errors)
        {
            if (errors == null)
            {
                return new Tuple<string, string>[0];
            }

            // The name is cut at its first '|', so "Sampno|2" becomes "Sampno"; a null list gives
            // an empty array.
            return errors.Select(er => new Tuple<string, string>(new String(er.Name.TakeWhile(ch => ch != '|').ToArray()), er.Message));
        }
    }
}
