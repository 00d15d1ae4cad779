/*
 * Saves samples from the validate-samples page through the generic total-save logic, and also
 * loads those samples for display. Before the base validation runs, each sample is checked in turn
 * for edit rights, for a stored original and for an unchanged modification stamp; the first
 * failure throws. For special fields of analyses, only new analyses that carry a SINFOFRM entry
 * get a script. GetSamplesAsync loads the page's field descriptions, then the samples and their
 * spec fields, and attaches each sample's spec fields under "specInfoForm".
 */
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.ResultEntry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic
{
	public class ValidateSamplesLogic : TotalSaveLogic<ValidateSamplesSaveModel, ValidateSamplesSampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>, IValidateSamplesLogic
	{
		private readonly IApplicationContext _applicationContext;
		/// <summary>
		/// Used by GetSamplesAsync to read the samples and their spec fields.
		/// </summary>
		private readonly IValidateSamplesQueries _validateSamplesQueries;
		/// <summary>
		/// Supplies the field descriptions of the validate-samples page, which the sample query
		/// needs.
		/// </summary>
		private readonly IFieldQueries _fieldQueries;
		private readonly IAccessRightLogic _accessRightLogic;

		/// <summary>
		/// The base method is not called, so the only special-field script added here is for a new
		/// analysis with a SINFOFRM entry. Existing analyses get no special-field update from this
		/// path.
		/// </summary>
		protected override void AddUpdateAnalysisSpecialFieldsScript(QBulk qBulk, ResultEntryAnalysisModel analysis, bool isNewAnalysis, IAuditTrailLog atLogAnalysis)
		{
			if (isNewAnalysis && analysis.SpecialFields != null)
			{
				// The key must match "SINFOFRM" exactly, because Equals compares ordinally and is
				// case-sensitive.
				if (analysis.SpecialFields.Any(x => x.Key.Equals("SINFOFRM")))
				{
					// The script goes into qBulk together with its shared DynamicParameters, so it
					// runs with the rest of the save batch.
					specialFieldsQueries.ApplyAddAnalysisWithValuesScript(qBulk, qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, analysis.SpecialFields["SINFOFRM"]);
				}
			}
		}

		public ValidateSamplesLogic(
			IResultQueries resultQueries,
			IPickListQueries pickListQueries,
			IAuditTrailQueries auditTrailQueries,
			IAnalysisQueries analysisQueries,
			IAccessRightLogic accessRightLogic,
			IPricingLogic pricingLogic,
			IApplicationContext applicationContext,
			ISampleQueries sampleQueries,
			ISampleValidator<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> sampleValidator,
			IResultSpecificationQueries resultSpecificationQueries,
			IChecksumGenerator checksumGenerator,
			IQueryExecutor queryExecutor,
			ILabObjCommentsQueries labObjCommentsQueries,
			ISampleLogic sampleLogic,
			IAuditTrailLogic auditTrailLogic,
			ISpecialFieldsQueries specialFieldsQueries,
			IAuditTrailLogBoxFactory auditTrailLogBoxFactory,
			IStatusTransitionsTotalAnalysisManager<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> analysisStatusTransitionsManager,
			IDateCalculationManager<ValidateSamplesSaveModel, ValidateSamplesSampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel> dateCalculationManager,
			ISystemManagerQueries systemManagerQueries,
			ICollectionGroupQueries collectionGroupQueries,
			ICalculationLogic calculationLogic,
			IConfigurationLogic configurationLogic,
			IEnrichValidateSamplesManager enrichSampleManager,
			IValidateSamplesQueries validateSamplesQueries,
			IFieldQueries fieldQueries
			) : base(applicationContext, auditTrailLogBoxFactory, sampleLogic, calculationLogic, configurationLogic, accessRightLogic, auditTrailLogic, pricingLogic, sampleQueries, analysisQueries, resultQueries, specialFieldsQueries, resultSpecificationQueries, pickListQueries, collectionGroupQueries, labObjCommentsQueries, systemManagerQueries, auditTrailQueries, queryExecutor, dateCalculationManager, analysisStatusTransitionsManager, sampleValidator, checksumGenerator, enrichSampleManager)
		{
			_applicationContext = applicationContext;
			_validateSamplesQueries = validateSamplesQueries;
			_fieldQueries = fieldQueries;
			_accessRightLogic = accessRightLogic;
		}

		#region ITotalSaveLogic

		public async override Task<ValidateSamplesSaveModel> SaveAsync(ValidateSamplesSaveModel model, bool performStateTransition = true)
		{
			return await base.SaveAsync(model, performStateTransition);
		}

		/// <summary>
		/// Each sample is checked in order, and the first failure throws and ends validation. The
		/// base validation runs only after every sample has passed.
		/// </summary>
		protected override void ValidateModel(ValidateSamplesSaveModel model)
		{
			foreach (ValidateSamplesSampleModel sample in model.Samples)
			{
				// Only the first entry of the sample's access rights list is converted and
				// checked.
				EntityAccessRightsModel accessRights = AccessRightsConverter.ToEntityAccessRightsModel(sample.AccessRightsAndPermissions.FirstOrDefault(), false);
				if (!accessRights.AccessEdit)
				{
					// The reasons are joined into one message ending in a period. For example,
					// ["Locked", "Released"] gives "Locked; Released.".
					throw new LogicValidationException(string.Join("; ", accessRights.AccessEditReasons) + ".");
				}

				// Origin is the stored copy of the sample. When it is null, the id was not found.
				if (sample.Origin == null)
				{
					throw new ObjectNotFoundException($"No SAMPLE was found with the id: {sample.SampleId}");
				}

				// The stored value is cast from object. A boxed DateTime or null works; any other
				// type throws InvalidCastException.
				DateTime? tsmod1 = (DateTime?)sample.Origin.SampleFields[SampleMapping.Map[SampleField.Moddate].QueryAlias];
				DateTime? tsmod2 = sample.OriginModified;

				// The stored stamp is compared with the stamp the client last saw. If they differ,
				// the save is refused unless ForceUpdate is true; a null ForceUpdate counts as not
				// forced. Two null stamps count as equal.
				if (tsmod1 != tsmod2 && model.ForceUpdate != true)
				{
					throw new OverwritingException($"The Sample {sample.SampleId} was changed by another user.");
				}
			}

			base.ValidateModel(model);
		}

		protected override async Task<IEnumerable<ResultEntryResultModel>> AddSaveSampleScript(QBulk qBulk, ValidateSamplesSampleModel sample, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
		{
			return await base.AddSaveSampleScript(qBulk, sample, dateTimeNow, auditTrailLogBox, reason);
		}

		/// <summary>
		/// The three queries run one after another. The field descriptions come first because the
		/// sample query takes them as input.
		/// </summary>
		public async Task<IEnumerable<ValidateSamplesModel>> GetSamplesAsync(IEnumerable<string> sampleIds, CancellationToken cancellationToken)
		{
			var fields = await _fieldQueries.GetPageFieldDescriptions(CustomizablePage.ValidateSamples.GetTitle());

			var samplesList = await _validateSamplesQueries.GetSamplesAsync(sampleIds, fields, cancellationToken);
			var specFields = await _validateSamplesQueries.GetSpecFieldsAsync(sampleIds, cancellationToken);

			// The spec fields are grouped by ObjectId, which is compared against each sample's
			// sample id, the ids they were read for.
			var specFieldsBySamples = specFields.GroupBy(sf => sf.ObjectId);

			// Select is lazy, so the spec fields are attached only when the caller enumerates the
			// result, and again on every further enumeration.
			return samplesList.Select(s =>
			{
				// The sample's Sampno value is cast to string and compared by string equality. A
				// non-string value would make the cast throw.
				var group = specFieldsBySamples.FirstOrDefault(g => g.Key == (string)s[SampleMapping.Map[SampleField.Sampno].QueryAlias]);

				// A sample with no spec fields gets no "specInfoForm" key at all.
				if (group != null)
				{
					s["specInfoForm"] = group.Select(x => x);
				}

				return s;
			});
		}

		#endregion
	}
}
