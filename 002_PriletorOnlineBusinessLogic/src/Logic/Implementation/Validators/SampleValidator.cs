/*
 * Checks a sample model before it is saved and collects every problem as an EntityValidationModel.
 * DoValidation runs the access checks first and returns as soon as one fails. If they pass, it
 * checks the collection group, then the sample fields, user fields and dates, and then passes each
 * analysis to the injected analysis validator. The field checks find each incoming key's
 * description through the query-alias mapping, and the date checks merge the incoming dates over
 * the values stored on Origin. Validate returns the same errors as name and message pairs, and the
 * protected stages are virtual so a subclass can replace any one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldDescriptions;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Validators
{
	/// <summary>
	/// Provides methods for validating sample and its groups, to avoid wrong data from specification or oracle file.
	/// </summary>
	/// <typeparam name="TAnl"> Specific analysis object.</typeparam>
	/// <typeparam name="TRes"> Specific result object.</typeparam>
	/// <typeparam name="TSpec"> Specific specification object.</typeparam>
	public class SampleValidator<TAnl, TRes, TSpec>
		: ISampleValidator<TAnl, TRes, TSpec>
		where TAnl : TotalAnalysisModel<TRes, TSpec>
		where TRes : TotalResultModel<TSpec>
		where TSpec : TotalSpecModel
	{
		private readonly IAnalysisValidator<TRes, TSpec> _analysisValidator;
		private readonly IApplicationConfig _applicationConfig;
		/// <summary>
		/// Fields that DoValidation leaves out when it asks HasChanges whether the sample was
		/// edited; adding a field here lets updates to that field pass without edit rights.
		/// </summary>
		private readonly SampleField[] ignorSampleFields = { SampleField.Moddate };

		public SampleValidator(IAnalysisValidator<TRes, TSpec> analysisValidator, IApplicationConfig applicationConfig)
		{
			_analysisValidator = analysisValidator;
			_applicationConfig = applicationConfig;
		}

		/// <summary>
		/// Provides all validation for a sample.
		/// </summary>
		/// <param name="entity">Model instance.</param>
		/// <param name="isOracle">Is the oracle.</param>
		/// <returns> List of validation errors.</returns>
		public virtual IEnumerable<EntityValidationModel> DoValidation(TotalSampleModel<TAnl, TRes, TSpec> entity, bool isOracle)
		{
			var result = new List<EntityValidationModel>();

			#region AccessValidation

			// Only the first access-rights entry is converted, together with SkipCheckRoles, into
			// the add and edit flags that the checks below read.
			var accessRights = AccessRightsConverter.ToEntityAccessRightsModel(entity.AccessRightsAndPermissions.FirstOrDefault(), entity.SkipCheckRoles);

			// A null Origin marks a sample being created, so only the add right matters here; each
			// access failure returns a single error and skips every later check.
			if (entity.Origin == null && !accessRights.AccessAdd)
			{
				result.Add(new EntityValidationModel(EntityType.Sample, $"No rights to create.", entity.SampleId));

				return result;
			}

			// Moddate changes alone do not count as an edit, so a timestamp-only update passes
			// without edit rights.
			if (entity.Origin != null && entity.HasChanges(ignorSampleFields) && !accessRights.AccessEdit)
			{
				result.Add(new EntityValidationModel(EntityType.Sample, $"No edit rights.", entity.SampleId));

				return result;
			}

			// Runs after the edit check and applies only to an existing sample, since a sample
			// being created has no Origin.
			if (entity.SkipCheckRoles
				&& entity.Origin != null
				&& !entity.Origin.CollectionGroupOwnerId.HasValue)
			{
				result.Add(new EntityValidationModel(EntityType.Sample, $"Update of public sample is not allowed.", entity.SampleId));

				return result;
			}

			#endregion

			if (entity.CollectionGroupId.HasValue)
			{
				// The group id is looked up in the sample's own groups first and then in the
				// public groups; an id found in neither gives null and produces no error.
				var collectionGroup = entity.OwnCollectionGroups.FirstOrDefault(cg => cg.Id == entity.CollectionGroupId)
					?? entity.PublicCollectionGroups.FirstOrDefault(cg => cg.Id == entity.CollectionGroupId);

				// This check does not return early, so field, date and analysis errors are still
				// added after it.
				if (collectionGroup?.IsReviewed == true)
				{
					result.Add(new EntityValidationModel(EntityType.Sample, $"Movement of the sample to the reviewed collection group is not allowed.", entity.SampleId));
				}
			}

			result.AddRange(SampleFieldsValidation(entity, isOracle));
			result.AddRange(UserFieldsValidation(entity));
			result.AddRange(SampleDatesValidation(entity));

			// Analysis errors are appended after all sample-level errors, in the order of
			// entity.Analyses.
			foreach (var analysis in entity.Analyses)
			{
				result.AddRange(_analysisValidator.DoValidation(analysis, isOracle));
			}

			return result;
		}

		/// <summary>
		/// Provides validation for a sample.
		/// </summary>
		/// <param name="entity">Model instance.</param>
		/// <param name="isOracle">Is the oracle.</param>
		/// <returns> List of validation errors.</returns>
		public virtual IEnumerable<Tuple<string, string>> Validate(TotalSampleModel<TAnl, TRes, TSpec> entity, bool isOracle)
		{
			// DoValidation runs in full when Validate is called, because it returns a built list;
			// only the projection to tuples is deferred until the result is enumerated.
			return DoValidation(entity, isOracle)
				.Select(x => new Tuple<string, string>(x.Name, x.Message));
		}

		/// <summary>
		/// Provides validation for sample fields.
		/// </summary>
		/// <param name="sample">Model instance.</param>
		/// <param name="isOracle">Is the oracle.</param>
		/// <returns> List of validation errors.</returns>
		protected virtual IEnumerable<EntityValidationModel> SampleFieldsValidation(TotalSampleModel<TAnl, TRes, TSpec> sample, bool isOracle)
		{
			var result = new List<EntityValidationModel>();
			// The map turns an incoming field key (a query alias) into a SampleField; keys with no
			// mapping give null and are skipped below without any error.
			var map = new FieldMapping<SampleField>(FieldMapType.QueryAlias, SampleMapping.Map);

			foreach(var sampleField in sample.SampleFields)
			{
				var searchKey = map[sampleField.Key];

				if (!searchKey.HasValue)
				{
					continue;
				}

				var fieldDescription = SampleFieldDescription.Description[searchKey.Value];
				
				if (!fieldDescription.IsNullable)
				{
					// A non-nullable field fails when its value is null or is a whitespace-only
					// string; the continue then skips the later checks, so a missing field gets
					// exactly one error.
					if (sampleField.Value == null || (fieldDescription.Type == FieldType.String && string.IsNullOrWhiteSpace((string)sampleField.Value)))
					{
						result.Add(new SampleFieldValidationModel(searchKey.Value, "Field is required.", sample.SampleId));

						continue;
					}
				}

				// The length check applies to nullable and non-nullable string fields alike, as
				// long as a value is present.
				if (fieldDescription.Type == FieldType.String &&
					sampleField.Value != null &&
					((string)sampleField.Value).Length > fieldDescription.Length)
				{
					result.Add(new SampleFieldValidationModel(searchKey.Value,
						$"The {sampleField.Key} field must be a string with a maximum length of '{fieldDescription.Length}'.",
						sample.SampleId));
				}

				if (fieldDescription.Type == FieldType.String && sampleField.Value != null && fieldDescription.CheckCharSet)
				{
					if (!((string)sampleField.Value).CheckCharSet(_applicationConfig.CharSetType))
					{
						result.Add(new SampleFieldValidationModel(searchKey.Value,
							_applicationConfig.CharSetType == CharSetType.ASCII ? "Only ASCII characters are allowed." : "Only Latin1 characters are allowed.",
							sample.SampleId));
					}
				}

				// A value that fails its type cast gets this error, but the loop carries on; the
				// range check below needs a successful int cast, so a bad int is not reported
				// twice.
				if (sampleField.Value != null &&
					((fieldDescription.Type == FieldType.Bool && !sampleField.Value.TryCast<bool>()) ||
					(fieldDescription.Type == FieldType.Date && !sampleField.Value.TryCast<DateTime>()) ||
					(fieldDescription.Type == FieldType.Float && !sampleField.Value.TryCast<float>()) ||
					(fieldDescription.Type == FieldType.Int && !sampleField.Value.TryCast<int>())))
				{
					result.Add(new SampleFieldValidationModel(searchKey.Value, "Not valid value for " + sampleField.Key, sample.SampleId));
				}

				if (sampleField.Value != null &&
					fieldDescription.Type == FieldType.Int && sampleField.Value.TryCast<int>(out var searchInt))
				{
					// IsSmallInt takes precedence over IntRange, and its bounds depend on
					// isOracle: for example, 12000 passes against [-32768, 32767] but fails
					// against the Oracle bounds [-9999, 9999].
					if (fieldDescription.IsSmallInt)
					{
						if (isOracle)
						{
							if (searchInt > 9999 || searchInt < -9999)
							{
								result.Add(new SampleFieldValidationModel(searchKey.Value, $"Value for {sampleField.Key} must be in diapason [-9999, 9999]", sample.SampleId));
							}
						}
						else
						{
							if (searchInt > 32767 || searchInt < -32768)
							{
								result.Add(new SampleFieldValidationModel(searchKey.Value, $"Value for {sampleField.Key} must be in diapason [-32768, 32767]", sample.SampleId));
							}
						}
					}
					else if (fieldDescription.IntRange != null)
					{
						// Both ends of IntRange are inclusive: with From 1 and To 10, a value of
						// 10 passes and 11 fails.
						if (searchInt < fieldDescription.IntRange.From || searchInt > fieldDescription.IntRange.To)
						{
							result.Add(new SampleFieldValidationModel(
								searchKey.Value,
								$"Value for {sampleField.Key} must be in diapason [{fieldDescription.IntRange.From}, {fieldDescription.IntRange.To}]",
								sample.SampleId));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Provides validation for user fields.
		/// </summary>
		/// <param name="sample">Model instance.</param>
		/// <returns> List of validation errors.</returns>
		protected virtual IEnumerable<EntityValidationModel> UserFieldsValidation(TotalSampleModel<TAnl, TRes, TSpec> sample)
		{
			var result = new List<EntityValidationModel>();

			// Declared once outside the loop and reused as the out target of each title lookup.
			ColumnType type = default;

			if (sample.UserFields != null && sample.UserFields.Count > 0)
			{
				// The join is an inner join on the field key and the description's ColumnName, so
				// a user field with no matching description gets no check, and a key that matches
				// two descriptions is checked twice.
				foreach (var userField in sample.UserFields
					.Join(sample.UserFieldDescriptions,
						uf => uf.Key,
						ufd => ufd.ColumnName,
						(uf, ufd) => new { ChangedUserField = uf, UserFieldDescription = ufd }))
				{
					// A DataType title that matches no ColumnType skips the field entirely, with
					// no error.
					if (EnumUtils.TryGetByTitle(userField.UserFieldDescription.DataType, out type))
					{
						var jointType = type.ToJointType();

						// A null value on a nullable user field passes, and no type or length
						// check runs on it.
						if (userField.ChangedUserField.Value == null)
						{
							if (!userField.UserFieldDescription.IsNullable)
							{
								result.Add(new SampleUserFieldValidationModel(userField.ChangedUserField.Key, "Field is required.", sample.SampleId));

								continue;
							}
						}
						else if (jointType == JointType.Date && !userField.ChangedUserField.Value.TryCast<DateTime>()
							|| jointType == JointType.Int && !userField.ChangedUserField.Value.TryCast<int>()
							|| jointType == JointType.Real && !userField.ChangedUserField.Value.TryCast<float>())
						{
							result.Add(new SampleUserFieldValidationModel(userField.ChangedUserField.Key, "Invalid value.", sample.SampleId));
						}
						else if (jointType == JointType.Text)
						{
							// Text user fields are checked for length only when DataLength is set;
							// unlike sample fields, they get no character-set check.
							if (userField.UserFieldDescription.DataLength.HasValue)
							{
								if (((string)userField.ChangedUserField.Value).Length > userField.UserFieldDescription.DataLength.Value)
								{
									result.Add(new SampleUserFieldValidationModel(userField.ChangedUserField.Key,
										$"Field must be a string with a maximum length of {userField.UserFieldDescription.DataLength.Value}.",
										sample.SampleId));
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Provides validation for sample dates.
		/// </summary>
		/// <param name="sample">Model instance.</param>
		/// <returns> List of validation errors.</returns>
		protected virtual IEnumerable<EntityValidationModel> SampleDatesValidation(TotalSampleModel<TAnl, TRes, TSpec> sample)
		{
			// Item1 is a priority, where 1 means the value could not be parsed and 2 means the
			// DueDate is missing; at the end only the lowest-priority error for each field is
			// kept.
			var dateValidations = new List<Tuple<int, SampleFieldValidationModel>>();

			// Presence is decided by the key alone, so a key sent with a null value still counts
			// as supplied.
			var hasSubmittedDate = sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Submitted].QueryAlias);
			var hasCollectedDate = sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Collected].QueryAlias);
			var hasDueDate = sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.DueDate].QueryAlias);

			if (hasSubmittedDate || hasCollectedDate || hasDueDate)
			{
				// The stored dates from Origin are the starting values, and they are null for a
				// new sample; each date that parses from the incoming fields replaces its stored
				// value below.
				var samplePersistentDates = new SampleDatesValidationModel
				{
					Collected = sample.Origin?.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Collected].QueryAlias) == true
						? TypeUtils.Cast<DateTime?>(sample.Origin.SampleFields[SampleMapping.Map[SampleField.Collected].QueryAlias])
						: null,
					DueDate = sample.Origin?.SampleFields.ContainsKey(SampleMapping.Map[SampleField.DueDate].QueryAlias) == true
						? TypeUtils.Cast<DateTime?>(sample.Origin.SampleFields[SampleMapping.Map[SampleField.DueDate].QueryAlias])
						: null,
					Modified = DateTime.UtcNow,
					Submitted = sample.Origin?.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Submitted].QueryAlias) == true
						? TypeUtils.Cast<DateTime?>(sample.Origin.SampleFields[SampleMapping.Map[SampleField.Submitted].QueryAlias])
						: null
				};

				if (hasSubmittedDate)
				{
					// When the cast fails, the stored value from Origin stays in
					// samplePersistentDates.
					if (sample.SampleFields[SampleMapping.Map[SampleField.Submitted].QueryAlias].TryCast<DateTime?>(out var date))
					{
						samplePersistentDates.Submitted = date;
					}
					else
					{
						dateValidations.Add(new Tuple<int, SampleFieldValidationModel>(1,
							new SampleFieldValidationModel(SampleField.Submitted, "Not valid value for Submitted.", sample.SampleId)));
					}
				}

				if (hasCollectedDate)
				{
					if (sample.SampleFields[SampleMapping.Map[SampleField.Collected].QueryAlias].TryCast<DateTime?>(out var date))
					{
						samplePersistentDates.Collected = date;
					}
					else
					{
						dateValidations.Add(new Tuple<int, SampleFieldValidationModel>(1,
							new SampleFieldValidationModel(SampleField.Collected, "Not valid value for Collected.", sample.SampleId)));
					}
				}

				if (hasDueDate)
				{
					if (sample.SampleFields[SampleMapping.Map[SampleField.DueDate].QueryAlias].TryCast<DateTime?>(out var date))
					{
						samplePersistentDates.DueDate = date;
					}
					else
					{
						dateValidations.Add(new Tuple<int, SampleFieldValidationModel>(1,
							new SampleFieldValidationModel(SampleField.DueDate, "Not valid value for DueDate.", sample.SampleId)));
					}
				}

				// The DueDate is required once the key is sent: if it is neither parsed from the
				// input nor stored on Origin, it is reported as missing.
				if (hasDueDate && !samplePersistentDates.DueDate.HasValue)
				{
					dateValidations.Add(new Tuple<int, SampleFieldValidationModel>(2,
						new SampleFieldValidationModel(SampleField.DueDate, "DueDate date is required.", sample.SampleId)));
				}
			}

			// Example: DueDate sent as an unparsable value on a new sample yields both a
			// priority-1 error and a priority-2 error for DueDate; grouping by field keeps only
			// the priority-1 "Not valid value for DueDate." message.
			return dateValidations
				.GroupBy(x => x.Item2.Field)
				.Select(g => g.OrderBy(x => x.Item1).First().Item2);
		}
	}
}
