/*
 * Moves a set of samples to a target state through the state manager, after an access check that
 * lists the samples which may not move and why. Electronic signature rejections are settled first.
 * Each remaining sample is then moved one at a time, and any failure is added to the same list.
 * The returned list holds every rejected sample with its reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using CalroTec;
using CalroTec.Exceptions;
using Serilog;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class SampleOperationLogic : ISampleOperationLogic
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IAccessRightLogic _accessRightLogic;

        public SampleOperationLogic(IApplicationContext applicationContext, IAccessRightLogic accessRightLogic)
        {
            _applicationContext = applicationContext;
            _accessRightLogic = accessRightLogic;
        }

        /// <summary>
        /// With allOrNothing true, any rejection left after signature handling stops the whole
        /// batch before a transition runs.
        /// </summary>
        public async Task<IEnumerable<RejectedOperationModel>> SetSampleStateOperation(IEnumerable<string> sampleIds, string endState, string? reason, int? eSignUserId, bool? allOrNothing)
        {
            var checkAccess = (await _accessRightLogic.CheckSetSampleStateOperationAvailability(
                sampleIds, endState)).ToList();

            // When a signer id is supplied, rejections that only ask for a signature or a
            // signature comment are dropped, because the signer is passed with the transition.
            if (checkAccess.Any(x => x.NotAvailableReason == "ELECTRONIC_SIGNATURE_IS_REQUIRED" ||
                                     x.NotAvailableReason == "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED") && eSignUserId is not null)
            {
                checkAccess = checkAccess.Where(x => 
                    x.NotAvailableReason != "ELECTRONIC_SIGNATURE_IS_REQUIRED" && 
                    x.NotAvailableReason != "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED").ToList();
            }

            // Without a signer, a rejection that asks only for a signature comment is settled by
            // signing as the current user, so UserId must have a value. For example, with samples
            // A and B, where A is rejected for ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED and no
            // signer is given, both move with the current user as signer. An
            // ELECTRONIC_SIGNATURE_IS_REQUIRED rejection stays in the list.
            if (checkAccess.Any(x => x.NotAvailableReason == "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED") &&
                eSignUserId is null)
            {
                eSignUserId = _applicationContext.UserId!.Value;
                checkAccess = checkAccess.Where(x => x.NotAvailableReason != "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED").ToList();
            }

            if (allOrNothing == true && checkAccess.Any()) return checkAccess;

            // ToArray fixes the samples to visit before the loop, so rejections added inside the
            // loop do not change which samples are processed.
            foreach (var sampleId in sampleIds.Where(x => !checkAccess.Any(y => y.EntityId.Equals(x)))
                .ToArray())
            {
                // Each failure becomes a rejection for that sample and the loop goes on with the
                // next one; only unexpected exceptions are logged at error level.
                try
                {
                    var identities = new Dictionary<string, object> {{"SAMPNO", sampleId}};
                    // Signature parameters are sent only when a signer id is known, otherwise
                    // null.
                    var parameters = eSignUserId is null
                        ? null
                        : new Dictionary<string, object> {{"SIGNREASON", reason}, {"eSignUserId", eSignUserId}};
                    StateManager.PerformManualTransition(_applicationContext.ConnectionInfo.RawConnectionString,
                        _applicationContext.ConnectionInfo.IsOracle,
                        "Sample",
                        identities,
                        parameters,
                        endState,
                        _applicationContext.UserId!.Value,
                        _applicationContext.Hsec,
                        _applicationContext.ConnectionInfo.ChecksumVersion,
                        _applicationContext.ConnectionInfo.TimeZoneInMinutes,
                        reason);
                }
                catch (CalroTecItemNotFoundException e)
                {
                    Log.Verbose(e.ToString());
                    checkAccess.Add(new RejectedOperationModel(sampleId, $"Entity not found."));
                }
                catch (CalroTecException e)
                {
                    Log.Verbose(e.ToString());
                    checkAccess.Add(new RejectedOperationModel(sampleId, e.Message));
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                    checkAccess.Add(new RejectedOperationModel(sampleId, $"Error during executing operation."));
                }
            }
            
            return checkAccess;
        }
    }
}
