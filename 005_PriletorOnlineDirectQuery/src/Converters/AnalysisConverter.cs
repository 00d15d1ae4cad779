/*
 * Turns flat query rows into one AnalysisModel per analysis, each with its own ResultModel list;
 * each row pairs one analysis with one of its results. Rows are grouped by all their
 * analysis-level columns. The analysis and its analyst and validating user are built from the
 * group key, and every row in the group becomes a result. Rows with no Analyte add no result, and
 * the results are sorted by FromSpecification and then by Analyte.
 */
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultModels;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Models;


namespace Priletor.Online.DirectQuery.Converters
{
    /// <summary>
    /// Holds a single stateless extension method; the conversion reads only its argument and keeps
    /// nothing between calls.
    /// </summary>
    public static class AnalysisConverter
    {
        /// <summary>
        /// Each row of a group is built into a result. Result falls back to the row's NarrativeText
        /// when the row has no Result. AnalysisCode and SampleId come from the group key, while the
        /// result's Analyst and ViolationUser come from the row's own columns. OrderBy and ThenBy
        /// are stable, so results equal in both FromSpecification and Analyte keep row order. An
        /// analysis whose rows all have a null Analyte still appears, with an empty Results list.
        /// Example: three rows with analytes B, A and null, all sharing one FromSpecification, give
        /// the results A then B.
        /// </summary>
        public static List<AnalysisModel> ToAnalysisModel(
            this List<AnalysisWithResultsModel> analysisWithResultModel)
        {
            // A null list gives null rather than an empty list, so callers must check for null; an
            // empty list gives an empty list.
            if (analysisWithResultModel == null)
            {
                return null;
            }

            // The anonymous-type key compares every listed property by value. Two rows for the
            // same analysis therefore fall into separate groups, and produce two AnalysisModels,
            // if any one of these columns differs between them, for example Comment or
            // CommentNumb. Key properties that are not copied to the model, such as CommentNumb,
            // still split groups. GroupBy keeps groups in the order each key first appears in the
            // input. The analysis Analyst takes CurrentState and ImageLink from the analysis
            // columns, and AValUser is built without an Id.
            return analysisWithResultModel
                .GroupBy(x => new
                {
                    x.AnalystDefaultPhoto,
                    x.AnalystName,
                    x.AnalystInitials,                      
                    x.AnalystNumber,                   
                    x.CurrentState,
                    x.Code,
                    x.Comment,
                    x.CommentNumb,
                    x.EndDate,
                    x.ImageLink,
                    x.Instrument,
                    x.LocationCode,
                    x.LocationDescription,
                    x.LogBatch,
                    x.Name,
                    x.NarrativeIsResult,
                    x.NarrativeText,
                    x.NarrativeModDate,
                    x.NarrativeChecksum,
                    x.Price,
                    x.RltSource,
                    x.SampleId,
                    x.StartDate,
                    x.Status,
                    x.Validated,
                    x.Modified,
                    x.RepAll,
                    x.AddComps,
                    x.DefaultMdl,
                    x.DefaultUnit,
                    x.DefaultMethod,
                    x.AllowRawResultManualEntry,
                    x.AnalysisHasReplicates,
                    x.ContId,
                    x.PrepDate,
                    x.FreeInputQualifier,
                    x.FreeInputResult,
                    x.FreeInputSecondary,
                    x.AssignAnl,
                    x.AssignInst,
                    x.ARef,
                    x.ADueDate,
                    x.IsLogBatchExists,
                    x.AValDate,
                    x.AValUserInitials,
                    x.AValUserImageLink,
                    x.AValUserCurrentState,
                    x.AValUserName,
                    x.AValUserUserPhoto
                })
                .Select(x =>
                    new AnalysisModel {
                        Analyst = new UserModel {
                            CurrentState = x.Key.CurrentState,
                            DefaultPhoto = x.Key.AnalystDefaultPhoto,
                            Initials = x.Key.AnalystInitials,
                            Name = x.Key.AnalystName,
                            Path = x.Key.ImageLink,
                            Id = x.Key.AnalystNumber
                        },
                        Code = x.Key.Code,
                        Comment = x.Key.Comment,
                        EndDate = x.Key.EndDate,
                        LocationCode = x.Key.LocationCode,
                        LocationDescription = x.Key.LocationDescription,
                        LogBatch = x.Key.LogBatch,
                        Name = x.Key.Name,
                        NarrativeIsResult = x.Key.NarrativeIsResult,
                        NarrativeText = x.Key.NarrativeText,
                        NarrativeModDate = x.Key.NarrativeModDate,
                        NarrativeChecksum = x.Key.NarrativeChecksum,
                        Price = x.Key.Price,
                        RltSource = x.Key.RltSource,
                        SampleId = x.Key.SampleId,
                        StartDate = x.Key.StartDate,
                        Status = x.Key.Status,
                        Validated = x.Key.Validated,
                        Modified = x.Key.Modified,
                        RepAll = x.Key.RepAll,
                        AddComps = x.Key.AddComps,
                        DefaultMdl = x.Key.DefaultMdl,
                        DefaultUnit = x.Key.DefaultUnit,
                        DefaultMethod = x.Key.DefaultMethod,
                        AllowRawResultManualEntry = x.Key.AllowRawResultManualEntry,
                        FreeInputQualifier = x.Key.FreeInputQualifier,
                        FreeInputResult = x.Key.FreeInputResult,
                        FreeInputSecondary = x.Key.FreeInputSecondary,
                        HasReplicates = x.Key.AnalysisHasReplicates,
                        AssignAnl = x.Key.AssignAnl,
                        AssignInst = x.Key.AssignInst,
                        ADueDate = x.Key.ADueDate,
                        ARef = x.Key.ARef,
                        IsLogBatchExists = x.Key.IsLogBatchExists,
                        Instrument = x.Key.Instrument,
                        AValDate = x.Key.AValDate,
                        ContId = x.Key.ContId,
                        PrepDate = x.Key.PrepDate,
                        AValUser = new UserModel {
                            CurrentState = x.Key.AValUserCurrentState,
                            DefaultPhoto = x.Key.AValUserUserPhoto,
                            Initials = x.Key.AValUserInitials,
                            Name = x.Key.AValUserName,
                            Path = x.Key.AValUserImageLink
                        },
                        Results = x
                        .Select(y =>
                            new ResultModel {
                                IsResult = y.IsResult,
                                Analyte = y.Analyte,
                                DilutionFactor = y.DilutionFactor,
                                EndDate = y.REndDate,
                                FromSpecification = y.FromSpecification,
                                LowerSpecification = y.LowerSpecification,
                                LowerWarning = y.LowerWarning,
                                MDL = y.Mdl,
                                PQL = y.Pql,
                                Qualify = y.Qualifier,
                                RawResult = y.RawResult,
                                Result = y.Result ?? y.NarrativeText,
                                SecondaryResult = y.SecondaryResult,
                                StartDate = y.RStartDate,
                                Target = y.Target,
                                Unit = y.Unit,
                                Method = y.Method,
                                UpperSpecification = y.UpperSpecification,
                                UpperWarning = y.UpperWarning,
                                AnalysisCode = x.Key.Code,
                                ResultModifiedDate = y.ResultModifiedDate,
                                ResultModifiedUser = y.ResultmodifiedUser,
                                SampleId = x.Key.SampleId,
                                ViolationType = y.ViolationType,
                                ViolationValue = y.ViolationValue,
                                Checksum = y.ResultChecksum,
                                Analyst = new UserModel {
                                    CurrentState = y.RCurrentState,
                                    DefaultPhoto = y.RAnalystDefaultPhoto,
                                    Initials = y.RAnalystInitials,
                                    Name = y.RAnalystName,
                                    Path = y.RImageLink,
                                    Id = y.RAnalystNumber
                                },
                                HasReplicates = y.HasReplicates,
                                ViolationUser = new UserModel {
                                    CurrentState = y.ViolationUserCurrentState,
                                    DefaultPhoto = y.ViolationUserPhoto,
                                    Initials = y.ViolationUserInitials,
                                    Name = y.ViolationUserName,
                                    Path = y.ViolationUserImageLink
                                },
                                ViolationDate = y.ViolationDate,
                                CasNumb=y.CasNumb
                            }
                        )
                        .Where(z => z.Analyte != null)
                        .OrderBy(z => z.FromSpecification)
                        .ThenBy(z => z.Analyte)
                        .ToList()
                    })
                .ToList();
        }
    }
}
