/*
 * Names eight extra fields for sample validation and sorts them into three lists. ModelFields and
 * ExtFields split the eight between them with no overlap. BoolFields is a subset of ModelFields.
 */
using System.Collections.Generic;

namespace Priletor.Online.Common.Constants
{
    public static class ValidateSamplesAddFields
    {
        public const string SPEC_INFO_FORM    = "specInfoForm";
        public const string ACCESS_RIGHT      = "accessRight";
        public const string ALL_VALIDATED     = "allValidated";
        public const string HAS_VIOLATIONS    = "hasViolations";
        public const string HAS_AUDIT_TRAILS  = "hasAuditTrails";
        public const string IN_ANY_BATCH      = "inAnyBatch";
        public const string ACCESS_EDIT       = "accessEdit";
        public const string ACCESS_READ       = "accessRead";



        public static readonly IEnumerable<string> ModelFields = new List<string>
        {
            SPEC_INFO_FORM, ACCESS_RIGHT, ALL_VALIDATED, HAS_VIOLATIONS, HAS_AUDIT_TRAILS, IN_ANY_BATCH
        };

        /// <summary>
        /// The four flags from ModelFields; specInfoForm and accessRight are not included.
        /// </summary>
        public static readonly IEnumerable<string> BoolFields = new List<string>
        {
            ALL_VALIDATED, HAS_VIOLATIONS, HAS_AUDIT_TRAILS, IN_ANY_BATCH
        };

        /// <summary>
        /// Only the two access names that ModelFields leaves out.
        /// </summary>
        public static readonly IEnumerable<string> ExtFields = new List<string>
        {
            ACCESS_EDIT, ACCESS_READ
        };
    }
}
