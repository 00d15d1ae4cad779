/*
 * Value-equality comparer for SamplesAnalysesPermissionsModel, which lets permission rows be
 * compared by content in Distinct, HashSet or Dictionary instead of by reference. Equals requires
 * the same runtime type and matching values for the same long list of identity, role, ownership,
 * analyst, hold and audit-trail properties that GetHashCode folds into its hash. The two lists are
 * in the same order. Keeping them aligned is what guarantees that equal rows hash equally, so a
 * property added to the model must be added to both methods.
 */
using Priletor.Online.Models;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public class SamplesAnalysesPermissionsModelComparer : IEqualityComparer<SamplesAnalysesPermissionsModel>
    {
        /// <summary>
        /// Two references to the same object are equal, and so are two nulls; a null against a
        /// non-null value is not.
        /// </summary>
        public bool Equals(SamplesAnalysesPermissionsModel x, SamplesAnalysesPermissionsModel y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
            // Objects of different runtime types are unequal even when every property matches, so
            // an instance of a derived type never matches a base-type instance.
            if (x.GetType() != y.GetType()) return false;
            // Every property must match. A single differing flag, such as RoleSampleRead true
            // against false, makes two rows for the same sample, analysis and location unequal.
            return x.SampleId == y.SampleId && x.AnalysisCode == y.AnalysisCode && x.LocationCode == y.LocationCode && x.RoleSampleEnter == y.RoleSampleEnter && x.RoleSampleRead == y.RoleSampleRead && x.RoleSampleEdit == y.RoleSampleEdit && x.RoleAnalysisRead == y.RoleAnalysisRead && x.RoleAnalysisEdit == y.RoleAnalysisEdit && x.RoleAnalysisEnter == y.RoleAnalysisEnter && x.SampleExists == y.SampleExists && x.SampleOwnershipActive == y.SampleOwnershipActive && x.SampleOwnershipPessimistic == y.SampleOwnershipPessimistic && x.UserIsSuperOwner == y.UserIsSuperOwner && x.UserIsSampleOwner == y.UserIsSampleOwner && x.UserIsSampleReadOwner == y.UserIsSampleReadOwner && x.UserIsSampleOptimisticOwner == y.UserIsSampleOptimisticOwner && x.AnalysisName == y.AnalysisName && x.AnalysisExists == y.AnalysisExists && x.AnalysisStatusIsZero == y.AnalysisStatusIsZero && x.AnalysisOwnershipActive == y.AnalysisOwnershipActive && x.AnalysisOwnershipPessimistic == y.AnalysisOwnershipPessimistic && x.UserIsAnalysisOwner == y.UserIsAnalysisOwner && x.UserIsAnalysisReadOwner == y.UserIsAnalysisReadOwner && x.UserIsAnalysisOptimisticOwner == y.UserIsAnalysisOptimisticOwner && x.AnalystByTestIsActive == y.AnalystByTestIsActive && x.AnalystByMethodIsActive == y.AnalystByMethodIsActive && x.UserIsAnalystByTest == y.UserIsAnalystByTest && x.UserIsAnalystByMethod == y.UserIsAnalystByMethod && x.UserIsAnalystByStatus == y.UserIsAnalystByStatus && x.UserIsAnalystByMethodPessimistic == y.UserIsAnalystByMethodPessimistic && x.RepAll == y.RepAll && x.AddComps == y.AddComps && x.AllowRawResultManualEntry == y.AllowRawResultManualEntry && x.DueDateOption == y.DueDateOption && x.ContractualHoldMinutes == y.ContractualHoldMinutes && x.RegulatoryHoldMinutes == y.RegulatoryHoldMinutes && x.RequiredGlobal == y.RequiredGlobal && x.AllowCustomReason == y.AllowCustomReason && x.AllowPreviousReason == y.AllowPreviousReason && x.SaveCustomReason == y.SaveCustomReason && x.RequiredSampleAuditTrail == y.RequiredSampleAuditTrail && x.RequiredAuditTrailForNewSample == y.RequiredAuditTrailForNewSample && x.RequiredAnalysisAuditTrail == y.RequiredAnalysisAuditTrail && x.RequiredAuditTrailForNewAnalysis == y.RequiredAuditTrailForNewAnalysis && x.RequiredLabobjobjectAuditTrail == y.RequiredLabobjobjectAuditTrail && x.RequiredAuditTrailForNewLabobjobject == y.RequiredAuditTrailForNewLabobjobject;
        }

        /// <summary>
        /// obj must not be null. Unlike Equals there is no null check, so the first property access
        /// would throw. The runtime type is not hashed, which is harmless because Equals never
        /// treats different types as equal.
        /// </summary>
        public int GetHashCode(SamplesAnalysesPermissionsModel obj)
        {
            // unchecked lets the multiply-and-xor wrap around instead of throwing
            // OverflowException when the project is compiled with overflow checking.
            unchecked
            {
                // Reference-type properties add 0 when they are null, so hashing never
                // dereferences a null member.
                var hashCode = obj.SampleId != null ? obj.SampleId.GetHashCode() : 0;
                // Each step multiplies the running value by the prime 397 and xors in the next
                // property, so property order affects the result. For example, a running value of
                // 1 followed by a property hash of 2 gives 1*397 ^ 2 = 399.
                hashCode = (hashCode * 397) ^ (obj.AnalysisCode != null ? obj.AnalysisCode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (obj.LocationCode != null ? obj.LocationCode.GetHashCode() : 0);
                // A boolean hashes to 1 for true and 0 for false, so each flag still changes the
                // result when it differs.
                hashCode = (hashCode * 397) ^ obj.RoleSampleEnter.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RoleSampleRead.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RoleSampleEdit.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RoleAnalysisRead.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RoleAnalysisEdit.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RoleAnalysisEnter.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.SampleExists.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.SampleOwnershipActive.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.SampleOwnershipPessimistic.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsSuperOwner.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsSampleOwner.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsSampleReadOwner.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsSampleOptimisticOwner.GetHashCode();
                hashCode = (hashCode * 397) ^ (obj.AnalysisName != null ? obj.AnalysisName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ obj.AnalysisExists.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AnalysisStatusIsZero.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AnalysisOwnershipActive.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AnalysisOwnershipPessimistic.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsAnalysisOwner.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsAnalysisReadOwner.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsAnalysisOptimisticOwner.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AnalystByTestIsActive.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AnalystByMethodIsActive.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsAnalystByTest.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsAnalystByMethod.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsAnalystByStatus.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.UserIsAnalystByMethodPessimistic.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RepAll.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AddComps.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AllowRawResultManualEntry.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.DueDateOption.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.ContractualHoldMinutes.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RegulatoryHoldMinutes.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RequiredGlobal.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AllowCustomReason.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.AllowPreviousReason.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.SaveCustomReason.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RequiredSampleAuditTrail.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RequiredAuditTrailForNewSample.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RequiredAnalysisAuditTrail.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RequiredAuditTrailForNewAnalysis.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RequiredLabobjobjectAuditTrail.GetHashCode();
                hashCode = (hashCode * 397) ^ obj.RequiredAuditTrailForNewLabobjobject.GetHashCode();
                // The property list must mirror Equals. A property compared in Equals but left out
                // here only weakens the hash, but one hashed here and not compared in Equals would
                // let equal rows hash differently.
                return hashCode;
            }
        }
    }
}
