/*
 * Turns field-level differences between an edited replicate or trend line and its original into
 * audit trail records. Each changed property yields one record built from a shared template, which
 * is then filled with a data type, old and new values and a changed-item label. A null reason
 * produces silent records and a non-null reason produces attended ones. Toggling a replicate's
 * inclusion in the graph always gives a silent record, plus an attended copy when a reason is
 * given. HasChangesForResult separately reports whether any field that affects the result changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Models
{
    public static class ReplicateExtensions
    {
        /// <summary>
        /// Both replicate and trend line records use this object type.
        /// </summary>
        private static readonly string _objectType = "SAMPLE|ANALYSIS|REPLICATE";

        /// <summary>
        /// Fields are compared with !=, so for strings a null and an empty value count as
        /// different. Records come out in a fixed order: Result, Date, MDL, Dilution Factor,
        /// Comments, Analyst, then the graph toggle. Example: if only Result and Comment changed,
        /// two records are returned, Result first.
        /// </summary>
        public static IEnumerable<AuditTrailRawModel> GetDifference(
            this ReplicateModel replicate,
            ReplicateModel origin,
            ReplicateDataModel replicateConfiguration,
            string reason,
            int checksumVersion)
        {
            var difference = new List<AuditTrailRawModel>();

            if (replicate.Result != origin.Result)
            {
                var resultAuditTrail = GetBasicAuditTrailForReplicate(replicate, replicateConfiguration, reason, checksumVersion);
                // The data type matches which old/new pair is filled: text fields use the text
                // pair, Date uses the date pair and Float uses the number pair.
                resultAuditTrail.PropertyDataType = ResultDataType.String.GetTitle();
                resultAuditTrail.OldValueText = origin.Result;
                resultAuditTrail.NewValueText = replicate.Result;
                resultAuditTrail.ChangedItem = "Result";

                difference.Add(resultAuditTrail);
            }

            if (replicate.Date != origin.Date)
            {
                var dateAuditTrail = GetBasicAuditTrailForReplicate(replicate, replicateConfiguration, reason, checksumVersion);
                dateAuditTrail.PropertyDataType = ResultDataType.Date.GetTitle();
                dateAuditTrail.OldValueDate = origin.Date;
                dateAuditTrail.NewValueDate = replicate.Date;
                dateAuditTrail.ChangedItem = "Date";

                difference.Add(dateAuditTrail);
            }

            if (replicate.MDL != origin.MDL)
            {
                var mdlAuditTrail = GetBasicAuditTrailForReplicate(replicate, replicateConfiguration, reason, checksumVersion);
                mdlAuditTrail.PropertyDataType = ResultDataType.String.GetTitle();
                mdlAuditTrail.OldValueText = origin.MDL;
                mdlAuditTrail.NewValueText = replicate.MDL;
                mdlAuditTrail.ChangedItem = "MDL";

                difference.Add(mdlAuditTrail);
            }

            if (replicate.DilutionFactor != origin.DilutionFactor)
            {
                var dilutionFactorAuditTrail = GetBasicAuditTrailForReplicate(replicate, replicateConfiguration, reason, checksumVersion);
                dilutionFactorAuditTrail.PropertyDataType = ResultDataType.Float.GetTitle();
                dilutionFactorAuditTrail.OldValueNumber = origin.DilutionFactor;
                dilutionFactorAuditTrail.NewValueNumber = replicate.DilutionFactor;
                dilutionFactorAuditTrail.ChangedItem = "Dilution Factor";

                difference.Add(dilutionFactorAuditTrail);
            }

            if (replicate.Comment != origin.Comment)
            {
                var commentAuditTrail = GetBasicAuditTrailForReplicate(replicate, replicateConfiguration, reason, checksumVersion);
                commentAuditTrail.PropertyDataType = ResultDataType.String.GetTitle();
                commentAuditTrail.OldValueText = origin.Comment;
                commentAuditTrail.NewValueText = replicate.Comment;
                commentAuditTrail.ChangedItem = "Comments";

                difference.Add(commentAuditTrail);
            }

            if (replicate.Analyst != origin.Analyst)
            {
                var analystAuditTrail = GetBasicAuditTrailForReplicate(replicate, replicateConfiguration, reason, checksumVersion);
                analystAuditTrail.PropertyDataType = ResultDataType.String.GetTitle();
                analystAuditTrail.OldValueText = origin.Analyst;
                analystAuditTrail.NewValueText = replicate.Analyst;
                analystAuditTrail.ChangedItem = "Analyst";

                difference.Add(analystAuditTrail);
            }

            if (replicate.IsChecked != origin.IsChecked)
            {
                // A null reason is passed on purpose so that the base record is silent whatever
                // the caller supplied; its Reason is then overwritten with the graph message.
                var silentAuditTrail = GetBasicAuditTrailForReplicate(replicate, replicateConfiguration, null, checksumVersion);
                silentAuditTrail.PropertyDataType = ResultDataType.String.GetTitle();
                // The value is the sequence number while the replicate is included and empty while
                // it is excluded. Example: sequence "3" going from included to excluded gives old
                // "3", new "" and reason "Replicate removed from Graph".
                silentAuditTrail.OldValueText = origin.IsChecked
                    ? origin.SequenceNumber
                    : string.Empty;
                silentAuditTrail.NewValueText = replicate.IsChecked
                    ? replicate.SequenceNumber
                    : string.Empty;
                silentAuditTrail.ChangedItem = "Replicate";
                silentAuditTrail.Reason = origin.IsChecked
                    ? "Replicate removed from Graph"
                    : "Replicate included in Graph";

                difference.Add(silentAuditTrail);

                if (reason != null)
                {
                    // The copy keeps every field of the silent record, but takes the caller's
                    // reason and the Attended type, so the toggle is logged twice.
                    var attendedAudtTrail = silentAuditTrail.Clone() as AuditTrailRawModel;
                    attendedAudtTrail.Reason = reason;
                    attendedAudtTrail.AuditType = "Attended";

                    difference.Add(attendedAudtTrail);
                }
            }

            return difference;
        }

        /// <summary>
        /// Compares the trend line period and type; the label depends on whether this is the first
        /// series.
        /// </summary>
        public static IEnumerable<AuditTrailRawModel> GetDifference(
            this ReplicateTrendLineSeriesModel model,
            ReplicateTrendLineSeriesModel origin,
            ReplicateDataModel configuration,
            string reason,
            int checksumVersion)
        {
            var difference = new List<AuditTrailRawModel>();

            if (model.Period != origin.Period)
            {
                var periodAuditTrail = GetBasicAuditTrailForReplicateTrendLine(model, configuration, reason, checksumVersion);
                periodAuditTrail.PropertyDataType = ResultDataType.Float.GetTitle();
                periodAuditTrail.OldValueNumber = origin.Period;
                periodAuditTrail.NewValueNumber = model.Period;
                // Sequence number 1 maps to the first trend line, and any other number maps to the
                // second.
                periodAuditTrail.ChangedItem = model.SequenceNumber == 1 ? "FirstTrendLineParameter" : "SecondTrendLineParameter";

                difference.Add(periodAuditTrail);
            }

            if (model.Type != origin.Type)
            {
                var typeAuditTrail = GetBasicAuditTrailForReplicateTrendLine(model, configuration, reason, checksumVersion);
                typeAuditTrail.PropertyDataType = ResultDataType.String.GetTitle();
                typeAuditTrail.OldValueText = origin.Type;
                typeAuditTrail.NewValueText = model.Type;
                typeAuditTrail.ChangedItem = model.SequenceNumber == 1 ? "FirstTrendLine" : "SecondTrendLine";

                difference.Add(typeAuditTrail);
            }

            return difference;
        }

        /// <summary>
        /// This covers ViolationType, which GetDifference does not audit. It leaves out Comment and
        /// IsChecked, so editing only those reports no result change.
        /// </summary>
        public static bool HasChangesForResult(this ReplicateModel model, ReplicateModel origin)
            => model.Result != origin.Result ||
               model.MDL != origin.MDL ||
               model.DilutionFactor != origin.DilutionFactor ||
               model.Date != origin.Date ||
               model.ViolationType != origin.ViolationType ||
               model.Analyst != origin.Analyst;

        /// <summary>
        /// A whitespace-only analyte counts as missing. Example: S1, PH, analyte "Cu", sequence 2
        /// gives "S1|PH|Cu|2"; analyte "  " gives "S1|PH|2".
        /// </summary>
        private static string GetAuditTrailObjectId(this ReplicateModel replicate, ReplicateDataModel configuration)
            => !string.IsNullOrEmpty(configuration.Analyte?.Trim())
                ? $"{configuration.SampleId}|{configuration.AnalysisCode}|{configuration.Analyte}|{replicate.SequenceNumber}"
                : $"{configuration.SampleId}|{configuration.AnalysisCode}|{replicate.SequenceNumber}";

        /// <summary>
        /// Each call stamps the current UTC time, so records from one comparison can carry slightly
        /// different times.
        /// </summary>
        private static AuditTrailRawModel GetBasicAuditTrailForReplicate(
            ReplicateModel replicate,
            ReplicateDataModel configuration,
            string reason,
            int checksumVersion)
        {
            var objectId = replicate.GetAuditTrailObjectId(configuration);

            return new AuditTrailRawModel
            {
                ObjectType = _objectType,
                ObjectId = objectId,
                Reason = reason == null ? "Audited in Silent mode" : reason,
                AuditType = reason == null ? "Silent" : "Attended",
                ChangeDateTime = DateTime.UtcNow,
                CheckSumVersion = checksumVersion
            };
        }

        private static AuditTrailRawModel GetBasicAuditTrailForReplicateTrendLine(
            ReplicateTrendLineSeriesModel trendLine,
            ReplicateDataModel configuration,
            string reason,
            int checksumVersion)
        {
            // The analyte is always included here, even when empty, so an empty analyte gives an
            // id such as "S1|PH|".
            var auditTrail = new AuditTrailRawModel
            {
                ObjectType = _objectType,
                ObjectId = $"{configuration.SampleId}|{configuration.AnalysisCode}|{configuration.Analyte}",
                Reason = reason == null ? "Audited in Silent mode" : reason,
                AuditType = reason == null ? "Silent" : "Attended",
                ChangeDateTime = DateTime.UtcNow,
                CheckSumVersion = checksumVersion

            };

            return auditTrail;
        }
    }
}
