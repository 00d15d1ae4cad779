/*
 * Projects a ResultOriginModel into two other result models. The first carries its values, limits,
 * qualifier and modification data. The second carries its sample, analysis, analyte, replicate and
 * part columns with a checksum and version supplied by the caller. Both methods return null for a
 * null origin.
 */
using System;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class ResultOriginModelConverter
    {
        public static ResultChecksumModel ToChecksumModel(this ResultOriginModel resultOriginModel)
        {
            if (resultOriginModel == null)
            {
                return null;
            }

            // A missing modification date becomes DateTime.MinValue, so ResultModifiedDate is
            // never null here.
            return new ResultChecksumModel {
                SampleId = resultOriginModel.SampleId,
                AnalysisCode = resultOriginModel.AnalysisCode,
                Analyte = resultOriginModel.Analyte,
                Result = resultOriginModel.Result,
                SecondaryResult = resultOriginModel.SecondaryResult,
                MDL = resultOriginModel.MDL,
                PQL = resultOriginModel.PQL,
                Qualify = resultOriginModel.Qualify,
                ResultModifiedDate = resultOriginModel.RModDate ?? DateTime.MinValue,
                ResultModifiedUser = resultOriginModel.RModUser,
                ViolationType = resultOriginModel.ViolationType,
                ViolationValue = resultOriginModel.ViolationValue
            };
        }

        public static ResultUpdateChecksumModel ToUpdateChecksumModel(this ResultOriginModel resultOriginModel, string checksum, int checksumVersion)
        {
            if (resultOriginModel == null)
            {
                return null;
            }

            // The checksum text and version are stored exactly as passed, since nothing here
            // computes or checks them; SampleId and AnalysisCode land in Sampno and Acode.
            return new ResultUpdateChecksumModel {
                Sampno = resultOriginModel.SampleId,
                Acode = resultOriginModel.AnalysisCode,
                Analyte = resultOriginModel.Analyte,
                ReplNum = resultOriginModel.ReplNum,
                ResultPart = resultOriginModel.ResultPart,
                ChecksumVersion = checksumVersion,
                ResultChecksum = checksum
            };
        }
    }
}
