/*
 * Converts sample-login data between stored entities, page models and the SIMC document. The
 * ToModel overloads copy configuration rows and samples into page models, taking display names
 * from the field catalogue and initials from a user list. The template overload joins each
 * configured field to that catalogue and to the field maps to work out mapping names and
 * user-field settings. ToSimc walks every sample of a login request: ToSIForm builds its
 * special-field forms, and ToAssignedAnalysis converts each analysis, calling GetComponentAnalytes
 * and ToComponentResult to attach result limits. Values are read from field dictionaries by the
 * query aliases in SampleMapping, AnalysisMapping and ResultMapping; missing strings mostly become
 * empty strings and missing dates go through Default with fixed fallback dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalyteModels;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.SIMC.Models;
using Priletor.Online.SIMC.Models.Enums;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using System.Globalization;
using Priletor.Online.DirectQuery.Converters;

namespace Priletor.Online.BusinessLogic.Converters
{
    /// <summary>
    /// Holds only extension methods and one shared lookup array. No state is kept between
    /// conversions, so the methods can be called in any order.
    /// </summary>
    public static class SampleLoginConverter
    {
        #region ToModel 
        /// <summary>
        /// Copies one stored login-field configuration row into its page model. A null row gives
        /// null, so the template overload below depends on its configuration rows being non-null
        /// before it sets properties on the result.
        /// </summary>
        public static SampleLoginConfigurationModel ToModel(this SampleLoginConfiguration entity)
        {
            if (entity == null)
            {
                return null;
            }
            var model = new SampleLoginConfigurationModel
            {
                TableName = entity.TableName,
                FieldName = entity.FieldName,
                FieldWidth = entity.FieldWidth,
                Alias = entity.Alias,
                SelectPickListValue = entity.SelectPickListValue,
                PropReadOnly = entity.PropReadOnly,
                Mandatory = entity.Mandatory,
                PropUpper = entity.PropUpper,
                FieldType = entity.FieldType,
                FieldSize = entity.FieldSize
            };
            // A DCOPY row with no alias gets the label Report Queue. Only null or empty counts as
            // missing, so an alias made of whitespace is kept.
            if ((model.FieldName == "DCOPY") && string.IsNullOrEmpty(model.Alias))
            {
                model.Alias = "Report Queue";
            }
            return model;
        }

        /// <summary>
        /// Copies one analysis-list search column into its model; a null entity gives null.
        /// </summary>
        public static AnalysisSearchConfigurationModel ToModel(this AnalysisSearchConfiguration entity)
        {
            if (entity == null)
            {
                return null;
            }
            var model = new AnalysisSearchConfigurationModel
            {
                Name = entity.Name,
                DataType = entity.DataType,
                ColumnHeader = entity.ColumnHeader
            };
            return model;
        }

        /// <summary>
        /// Copies one location-list search column into its model; a null entity gives null.
        /// </summary>
        public static LocationListSearchConfigurationModel ToModel(this LocationListSearchConfiguration entity)
        {
            if (entity == null)
            {
                return null;
            }
            var model = new LocationListSearchConfigurationModel
            {
                Name = entity.Name,
                DataType = entity.DataType,
                ColumnHeader = entity.ColumnHeader
            };
            return model;
        }

        /// <summary>
        /// Builds the sample page model by copying the entity's fields one to one, with three
        /// derived parts: the signer's initials, the user fields renamed and typed from the field
        /// catalogue, and the first SI form trimmed. Unlike the other overloads there is no null
        /// guard, so entity and users must be non-null.
        /// </summary>
        public static SampleModel ToModel(this Sample entity, IEnumerable<FieldModel> fields, IEnumerable<UserProfileModel> users)
        {
            // SignUserInitials comes from the first user whose Id equals SignUser and stays null
            // when none matches. Each user field takes its name from the SUSERFLDS catalogue entry
            // whose ColumnName equals the stored name, falling back to the stored name. For
            // example, a stored field X whose catalogue entry has FieldName Y is shown as Y.
            var theModel = new SampleModel
            {
                SampNo = entity.SampNo,
                LocCode = entity.LocCode,
                SStatus = entity.SStatus,
                LocDescr = entity.LocDescr,
                Project = entity.Project,
                RepName = entity.RepName,
                InvName = entity.InvName,
                LogBatch = entity.LogBatch,
                LogUser = entity.LogUser,
                SubDate = entity.SubDate,
                RepAdd1 = entity.RepAdd1,
                RepAdd2 = entity.RepAdd2,
                RepAdd3 = entity.RepAdd3,
                RepAdd4 = entity.RepAdd4,
                RepAdd5 = entity.RepAdd5,
                InvAdd1 = entity.InvAdd1,
                InvAdd2 = entity.InvAdd2,
                InvAdd3 = entity.InvAdd3,
                InvAdd4 = entity.InvAdd4,
                InvAdd5 = entity.InvAdd5,
                ColDate = entity.ColDate,
                DueDate = entity.DueDate,
                RDueDate = entity.RDueDate,
                InvDate = entity.InvDate,
                ExpDate = entity.ExpDate,
                RepDate = entity.RepDate,
                SampCol = entity.SampCol,
                PriceList = entity.PriceList,
                PONumber = entity.PONumber,
                BillRate = entity.BillRate,
                SIForm = entity.SIForm,
                InvNo = entity.InvNo,
                Owner = entity.Owner,
                DoVal = entity.DoVal,
                ValUser = entity.ValUser,
                ValDate = entity.ValDate,
                DoSpec = entity.DoSpec,
                DoInv = entity.DoInv,
                RepCopies = entity.RepCopies,
                DCopy = entity.DCopy,
                DueOpt = entity.DueOpt,
                HoldDays = entity.HoldDays,
                RHoldDays = entity.RHoldDays,
                PriceBySample = entity.PriceBySample,
                SamplePrice = entity.SamplePrice,
                SamplePriceIsSet = entity.SamplePriceIsSet,
                ReadOwner = entity.ReadOwner,
                ProcessSchedulerLoginDept = entity.ProcessSchedulerLoginDept,
                IsAddToPS = entity.IsAddToPS,
                NumberOfLabels = entity.NumberOfLabels,
                SampleNotCollectedReason = entity.SampleNotCollectedReason,
                PSInitialStatus = entity.PSInitialStatus,
                CurrentState = entity.CurrentState,
                LatitudeReal = entity.LatitudeReal,
                LongitudeReal = entity.LongitudeReal,
                LatitudeExpected = entity.LatitudeExpected,
                LongitudeExpected = entity.LongitudeExpected,
                ColDueDate = entity.ColDueDate,
                Address = entity.Address,
                SampleCollectionStatus = entity.SampleCollectionStatus,
                Report = entity.Report,
                AddressReal = entity.AddressReal,
                SignUser = entity.SignUser,
                SignUserInitials = users.FirstOrDefault(u => u.Id == entity.SignUser)?.Initials,
                SignDate = entity.SignDate,
                SignReason = entity.SignReason,
                TheComments = entity.TheComments,
                SampleSIForms = entity.SampleSIForms,
                SampleUserFields = entity.SampleUserFields.Select(suf => new UserFieldModel
                {
                    Name = fields.FirstOrDefault(f => f.TableName == "SUSERFLDS" && f.ColumnName == suf.Name)?.FieldName ?? suf.Name,
                    DataType = suf.DataType,
                    CurrentValue = ((Func<object>)(() =>
                    {
                        // The type comes from the matching catalogue entry's DataType text. When
                        // no entry matches, or the text is not a ColumnType name, TryParse fails
                        // and type keeps the enum's default value. The value is then treated as a
                        // date only if that default is Datetime or Date.
                        Enum.TryParse(fields.FirstOrDefault(f => f.TableName == "SUSERFLDS" && f.ColumnName == suf.Name)?.DataType, out ColumnType type);

                        // The raw string is kept unless the date branch below succeeds, so a
                        // non-date field, or a date that will not parse, stays as text.
                        object value = suf.CurrentValue;

                        if (type == ColumnType.Datetime || type == ColumnType.Date)
                        {
                            // Parsing uses the invariant culture, so the same stored text gives
                            // the same DateTime on any server locale. The result is boxed into
                            // value, so CurrentValue carries either a DateTime or the original
                            // string.
                            if (DateTime.TryParse(suf.CurrentValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTimeValue))
                            {
                                value = dateTimeValue;
                            }
                        }

                        return value;
                    }))()
                }),
                Analyses = entity.Analyses,
                AddressList = entity.AddressList,
                Exceptions = entity.Exceptions,
                DocObjects = entity.DocObjects,
                Customer = entity.Customer,
                ReqTime = entity.ReqTime,
                Department = entity.Department,
                SPriority = entity.SPriority,
                ParentId = entity.ParentId,
                ColokTime = entity.ColokTime,
                LabReleaseTime = entity.LabReleaseTime,
                ProductOkTime = entity.ProductOkTime,
                Paused = entity.Paused,
                ShipTime = entity.ShipTime,
                Disabled = entity.Disabled,
                OkToCollect = entity.OkToCollect,
                OriginalTime = entity.OriginalTime
            };

            // Only the first SI form is processed: its fields whose FieldNo is 0 are dropped, and
            // the filtered array is written back at index 0. A null or empty SampleSIForms skips
            // this step, and any later forms keep all their fields.
            var sampleSiForm = theModel.SampleSIForms?.FirstOrDefault();
            if (sampleSiForm != null)
            {
                sampleSiForm.TheSIFields = sampleSiForm.TheSIFields.Where(x => x.FieldNo != 0).ToArray();
                theModel.SampleSIForms[0] = sampleSiForm;
            }

            return theModel;
        }
        #endregion
        #region ToSimc
        /// <summary>
        /// Builds one SIMC document for a login request. anlSpec is keyed by analysis code;
        /// resultSpec is nested by location code, then analysis code, then analyte name. A null
        /// model gives null.
        /// </summary>
        public static SIMC.Models.SIMC ToSimc(this LoginModel model
            , string currentUser
            , IDictionary<string, IEnumerable<AnalyteSpecificationModel>> anlSpec
            , Dictionary<string, Dictionary<string, Dictionary<string, ResultSpecificationModel>>> resultSpec
            , IEnumerable<FieldModel> fields
            , IEnumerable<SpecFieldDefModel> siFormsDef
            , IEnumerable<IDictionary<string, object>> mailLists
            , int timeZoneInMinutes
            , bool useContainer)
        {
            if (model == null)
            {
                return null;
            }

            // SampleGroup is created here so that its Groups, Exceptions and Samples can be set
            // below. UseContainers copies the caller's flag, and Version is written as a fixed
            // string.
            var simc = new SIMC.Models.SIMC
            {
                Version = "6.11.0.2121",
                CurrentUser = currentUser,
                UseContainers = useContainer,
                SampleGroup = new SampleGroup()
            };

            // Groups and Exceptions are set to empty arrays rather than left null, so the document
            // always carries both collections.
            simc.SampleGroup.Groups = new Group[] { };
            simc.SampleGroup.Exceptions = new SIMCException[] { };

            var samples = new List<SIMC.Models.Sample>();
            // Local time is derived by adding the caller's offset in minutes to UTC, then marking
            // the result Unspecified so it no longer claims to be UTC. For example, an offset of
            // -300 turns a UTC clock of 15:00 into 10:00 with no kind. It is taken once, so every
            // sample shares the same fallback time.
            var now = DateTime.UtcNow.AddMinutes(timeZoneInMinutes);
            now = DateTime.SpecifyKind(now, DateTimeKind.Unspecified);

            // Each incoming sample produces exactly one SIMC sample, in the same order. An empty
            // Samples list yields an empty Samples array.
            foreach (var sm in model.Samples)
            {
                var sample = new Sample();
                // The sample number is the literal prefix SAMPNO followed by the Sampno field. If
                // the lookup gives null, string concatenation yields the prefix alone.
                sample.SampNo = "SAMPNO" + sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Sampno].QueryAlias);
                sample.SampleNotCollectedReason = sm.NotCollectedReason ?? "";
                // A missing submitted date goes through Default with the request-wide now computed
                // above. The other sample dates below use LegacyDefaultDate instead.
                sample.SubDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Submitted].QueryAlias).Default(now);
                sample.Address = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Address].QueryAlias) ?? "";
                sample.SampleCollectionStatus = "";
                sample.AddressReal = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Addressreal].QueryAlias) ?? "";
                // Numeric, boolean and nullable lookups have no ?? fallback, so whatever
                // TryGetValue returns for an absent key is stored as is.
                sample.BillRate = sm.SampleFields.TryGetValue<double>(SampleMapping.Map[SampleField.Billrate].QueryAlias);
                sample.ColDueDate = sm.SampleFields.TryGetValue<DateTime?>(SampleMapping.Map[SampleField.ColDueDate].QueryAlias);
                sample.ColDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Collected].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                // Exactly one comment, numbered 1, is always sent, holding the Comment field or an
                // empty string.
                sample.TheComments = new Comment[] { new Comment
                    {
                        CommentNumber = 1,
                        TheComment = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Comment].QueryAlias) ?? ""
                    }
                };
                sample.DCopy = sm.SampleFields.TryGetValue<bool>(SampleMapping.Map[SampleField.DCopy].QueryAlias);
                sample.DoInv = sm.SampleFields.TryGetValue<bool>(SampleMapping.Map[SampleField.DoInv].QueryAlias);
                sample.DoSpec = sm.SampleFields.TryGetValue<bool>(SampleMapping.Map[SampleField.Dospec].QueryAlias);
                sample.DoVal = sm.SampleFields.TryGetValue<bool>(SampleMapping.Map[SampleField.DoVal].QueryAlias);
                sample.DueDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.DueDate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                // DueOpt is fixed to S for every sample, whatever the input fields hold.
                sample.DueOpt = "S";
                sample.ExpDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Expdate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                sample.InvAdd1 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Invadd1].QueryAlias) ?? "";
                sample.InvAdd2 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Invadd2].QueryAlias) ?? "";
                sample.InvAdd3 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Invadd3].QueryAlias) ?? "";
                sample.InvAdd4 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Invadd4].QueryAlias) ?? "";
                sample.InvAdd5 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Invadd5].QueryAlias) ?? "";
                sample.InvDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Invdate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                sample.InvName = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Invname].QueryAlias) ?? "";
                // The invoice number is read as long and narrowed to int by an explicit cast;
                // RepCopies below is handled the same way.
                sample.InvNo = (int)sm.SampleFields.TryGetValue<long>(SampleMapping.Map[SampleField.Invno].QueryAlias);
                sample.LatitudeExpected = sm.SampleFields.TryGetValue<double?>(SampleMapping.Map[SampleField.LatitudeExpected].QueryAlias);
                sample.LatitudeReal = sm.SampleFields.TryGetValue<double?>(SampleMapping.Map[SampleField.LatitudeReal].QueryAlias);
                sample.LocCode = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Loccode].QueryAlias) ?? "";
                sample.LocDescr = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Locdescr].QueryAlias) ?? "";
                sample.LogBatch = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.LogBatch].QueryAlias) ?? "";
                // When the input gives no login user, the current user is recorded in its place.
                sample.LogUser = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.LoginUser].QueryAlias) ?? currentUser;
                sample.LongitudeExpected = sm.SampleFields.TryGetValue<double?>(SampleMapping.Map[SampleField.LongitudeExpected].QueryAlias);
                sample.LongitudeReal = sm.SampleFields.TryGetValue<double?>(SampleMapping.Map[SampleField.LongitudeReal].QueryAlias);
                sample.Owner = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Owner].QueryAlias) ?? "";
                sample.PONumber = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.PONumber].QueryAlias) ?? "";
                sample.PriceList = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.PriceList].QueryAlias) ?? "";
                sample.Project = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Project].QueryAlias) ?? "";
                sample.RDueDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Rduedate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                sample.RepAdd1 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Repadd1].QueryAlias) ?? "";
                sample.RepAdd2 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Repadd2].QueryAlias) ?? "";
                sample.RepAdd3 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Repadd3].QueryAlias) ?? "";
                sample.RepAdd4 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Repadd4].QueryAlias) ?? "";
                sample.RepAdd5 = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Repadd5].QueryAlias) ?? "";
                sample.RepCopies = (int)sm.SampleFields.TryGetValue<long>(SampleMapping.Map[SampleField.Repcopies].QueryAlias);
                sample.RepDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Repdate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                sample.RepName = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Repname].QueryAlias) ?? "";
                sample.Report = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Report].QueryAlias) ?? "";
                sample.SampCol = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.SampleCollector].QueryAlias) ?? "";
                sample.ReadOwner = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Sreadowner].QueryAlias) ?? "";
                // SStatus is fixed to B for every sample; no status is read from the input fields.
                sample.SStatus = "B";
                sample.ValDate = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Valdate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                sample.ValUser = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Valuser].QueryAlias) ?? "";
                sample.SignDate = sm.SampleFields.TryGetValue<DateTime?>(SampleMapping.Map[SampleField.Signdate].QueryAlias);
                sample.SignUser = sm.SampleFields.TryGetValue<int>(SampleMapping.Map[SampleField.Signuser].QueryAlias);

                // SI forms are built before SIForm below because that fallback reads the name of
                // the form numbered 1 from this array.
                sample.SampleSIForms = sm.SpecialFields.ToSIForm(siFormsDef);

                // Precedence is the Siform field, then the name of the SI form whose SIFormNo is
                // 1, then an empty string. For example, a sample with forms numbered only 2 and 3
                // and no Siform field gets an empty SIForm.
                sample.SIForm = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Siform].QueryAlias) ?? sample.SampleSIForms?.FirstOrDefault(sf => sf.SIFormNo == 1)?.SIFormName ?? "";

                // The inner join keeps only user fields whose key equals the FieldName of a
                // SUSERFLDS catalogue entry. Unknown keys are dropped, and a key matched by two
                // entries appears twice. The type is the full runtime type name of a non-null
                // value, otherwise AppropriateJointType of the catalogue DataType; a null value is
                // sent as an empty string.
                var userFields = from uf in sm.UserFields
                                 join f in fields.Where(f => f.TableName == "SUSERFLDS") on uf.Key equals f.FieldName
                                 select (Name: uf.Key, Value: uf.Value?.ToString() ?? "", Type: ((uf.Value?.GetType().FullName) ?? Priletor.Online.BusinessLogic.Converters.AnalysisConverter.AppropriateJointType(f.DataType)));

                // Name and Abbreviation both carry the field key, and Width is fixed at -1 for
                // every user field.
                sample.SampleUserFields = userFields.Select(g => new UserField
                {
                    CurrentValue = g.Value ?? "",
                    Name = g.Name,
                    Abbreviation = g.Name,
                    DataType = g.Type,
                    Width = -1
                }).ToArray();

                // Result limits are chosen by location code. If the sample has a Loccode entry and
                // resultSpec holds that code, its analysis-keyed dictionary is used. Otherwise the
                // empty dictionary means no analysis below gets component analytes.
                var anlResSpecDict = new Dictionary<string, Dictionary<string, ResultSpecificationModel>>();
                if (sm.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Loccode].QueryAlias))
                {
                    var locCode = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Loccode].QueryAlias);

                    if (locCode != null && resultSpec.ContainsKey(locCode))
                    {
                        anlResSpecDict = resultSpec[locCode];
                    }
                }

                // The Analyses array mixes types: first one AssignedAnalysis per input analysis,
                // then a single empty AssignedStudyGroups, then a single empty Containers. With
                // two analyses the array has four entries.
                var assignedEntries = new List<object>();
                // The Select is deferred and runs inside AddRange, after SubDate was set above, so
                // every analysis receives this sample's submitted date for its result fallbacks.
                var analyses = sm.Analyses.Select(a => a.ToAssignedAnalysis(anlSpec, anlResSpecDict, siFormsDef, timeZoneInMinutes, sample.SubDate));
                assignedEntries.AddRange(analyses);
                var sgs = new AssignedStudyGroups[] { new AssignedStudyGroups { Items = new AssignedStudyGroup[] { } } };
                assignedEntries.AddRange(sgs);
                var containers = new Containers[] { new Containers { Items = new Container[] { } } };
                assignedEntries.AddRange(containers);
                sample.Analyses = assignedEntries.ToArray();
                // Each mail-list reference is matched to the first row whose objid equals
                // MlReference and whose objnumb text equals ObjNumb. With no match an empty
                // dictionary is passed, so that address gets no user fields. For the lookup to
                // run, every row needs an objid that is a string or null and a non-null objnumb.
                sample.AddressList = sm.MaillistRef.Select(ml => ml.ToMailListAddress(
                    mailLists.FirstOrDefault(m => (string)m["objid"] == ml.MlReference && m["objnumb"].ToString() == ml.ObjNumb)
                    ?? new Dictionary<string, object>())).ToArray();
                sample.Exceptions = new SIMCException[] { };
                var documentObjects = new List<DocumentObject>();
                // Attachment numbering restarts at 1 for every sample, so three attachments get 1,
                // 2 and 3. Each attachment's Id becomes the file specification.
                var docNumber = 1;
                if (sm.AttachmentsAdded != null && sm.AttachmentsAdded.Any())
                {
                    foreach (var att in sm.AttachmentsAdded)
                    {
                        var document = new DocumentObject
                        {
                            ObjectType = "SAMPLE",
                            DocObjectAssociationType = DocumentObjectAssociationType.Attach,
                            DocumentDescription = att.Description,
                            DocumentNumber = docNumber++,
                            OriginalFileSpecification = att.Id,
                            SampleNo = sm.SampleId,
                            ACode = "",
                            GroupID = ""
                        };
                        documentObjects.Add(document);
                    }
                }
                sample.DocObjects = documentObjects.ToArray();
                // A missing initial status defaults to SAMP_NOT_READY, the same default the
                // template overload applies.
                sample.PSInitialStatus = sm.InitialStatus ?? "SAMP_NOT_READY";
                sample.CurrentState = "";
                sample.ProcessSchedulerLoginDept = "";
                // NumberOfLabels and SPriority are read as int and have no fallback beyond what
                // TryGetValue returns.
                sample.NumberOfLabels = sm.SampleFields.TryGetValue<int>(SampleMapping.Map[SampleField.Numberoflabels].QueryAlias);
                sample.Customer = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Customer].QueryAlias) ?? "";
                sample.ReqTime = sm.SampleFields.TryGetValue<DateTime>(SampleMapping.Map[SampleField.Reqtime].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
                sample.Department = sm.SampleFields.TryGetValue<string>(SampleMapping.Map[SampleField.Department].QueryAlias) ?? "";
                sample.SPriority = sm.SampleFields.TryGetValue<int>(SampleMapping.Map[SampleField.SPriority].QueryAlias);
                // The remaining workflow fields are set to fixed empty, null or false values
                // rather than read from the input.
                sample.ParentId = "";
                sample.ColokTime = null;
                sample.LabReleaseTime = null;
                sample.ProductOkTime = null;
                sample.Paused = false;
                sample.ShipTime = null;
                sample.Disabled = false;
                sample.OkToCollect = false;
                sample.OriginalTime = null;
                samples.Add(sample);
            }
            // Samples is assigned once after the loop, so a conversion that throws part way leaves
            // the document without samples.
            simc.SampleGroup.Samples = samples.ToArray();
            return simc;
        }

        /// <summary>
        /// Mail-list columns listed here are kept out of the address user fields. ToMailListAddress
        /// compares keys to this list without regard to case, so objid and OBJID are both excluded.
        /// </summary>
        public static string[] ExcludedMailListFields = new string[]
        {
            "DOCTYPE",
            "ADDRTYPE",
            "PRIMARY",
            "OBJID",
            "OBJTYPE",
            "OBJNUMB",
            "HSEC",
            "MLREFERENCESAVED",
            "MLREFERENCE"
        };

        /// <summary>
        /// Builds one mail-list address from a reference and its matched mail-list row. A null
        /// reference gives null, which then sits as a null entry in the AddressList array.
        /// </summary>
        private static MailListAddress ToMailListAddress(this MailModel model, IDictionary<string, object> mailFelds)
        {
            if (model == null)
            {
                return null;
            }
            // MLRNum is ObjNumb converted by TypeUtils.Cast to int, and Primary is true only when
            // Prime equals -1.
            return new MailListAddress()
            {
                AddrType = model.AddrType,
                DocType = model.DocType,
                MailUserFields = mailFelds
                    .Where(mf => !ExcludedMailListFields.Contains(mf.Key, StringComparer.InvariantCultureIgnoreCase))
                    .Select(mf => new MailListAddressUserField
                    {
                        Abbreviation = mf.Key,
                        CurrentValue = mf.Value?.ToString() ?? "",
                        DataType = mf.Value?.GetType().FullName ?? "",
                        Name = mf.Key,
                        Width = -1
                    })
                    .ToArray(),
                MlReference = model.MlReference,
                MLRNum = Priletor.Online.Common.Utils.TypeUtils.Cast<int>(model.ObjNumb),
                Primary = model.Prime == -1
            };
        }

        /// <summary>
        /// Turns a flat list of special fields into SI forms, one per distinct FormNo and FormName
        /// pair. The definitions for the form name decide which fields appear: each definition
        /// gives one field, filled from the submitted field of the same name if there is one.
        /// Submitted fields with no definition are dropped. A null list gives an empty array.
        /// </summary>
        private static SIForm[] ToSIForm(this IEnumerable<SpecFieldModel> models, IEnumerable<SpecFieldDefModel> siFormsDef)
        {
            if (models == null)
            {
                return new SIForm[] { };
            }
            // Grouping by both number and name means the same name under two numbers gives two
            // separate forms.
            var result = models.GroupBy(m => new { FormNo = m.FormNo, FormName = m.FormName })
                .Select(gr =>
            {
                // The group join pairs each definition with the first submitted field whose
                // FieldName equals SIFldName. When none exists, Field is null and the definition's
                // own name, number and prompt are used, with an empty value.
                var res = (from def in siFormsDef.Where(x => x.SInfoFrm == gr.Key.FormName)
                           join grf in gr on def.SIFldName equals grf.FieldName into ad
                           select new
                           {
                               FieldDef = def,
                               Field = ad.FirstOrDefault()
                           });
                // Layout, type, font and width always come from the definition. Fields are sorted
                // by the chosen FieldNo, so a submitted FieldNumber can move a field within the
                // form.
                return new SIForm()
                {
                    SIFormName = gr.Key.FormName,
                    SIFormNo = gr.Key.FormNo,
                    TheSIFields = res.Select(x => new SIField
                    {
                        Name = x.Field?.FieldName ?? x.FieldDef.SIFldName,
                        FieldNo = x.Field?.FieldNumber ?? x.FieldDef.FieldNum,
                        Label = x.Field?.FieldPrompt ?? x.FieldDef.FldPrompt,
                        CurrentValue = x.Field?.FieldValue ?? "",
                        DataType = x.FieldDef.FldType,
                        FieldFontColor = x.FieldDef.FldFontColor,
                        FieldFontName = x.FieldDef.FldFontName ?? "",
                        FieldFontSize = x.FieldDef.FldFontSize,
                        FieldLeft = x.FieldDef.FldLeft,
                        FieldLength = x.FieldDef.CtlLength,
                        FieldOther = x.FieldDef.FldOther,
                        FieldRequired = x.FieldDef.FldRequired,
                        FieldTabIndex = x.FieldDef.TabOrder,
                        FieldTop = x.FieldDef.FldTop,
                        Width = x.FieldDef.FldMaxChars
                    }).OrderBy(x => x.FieldNo).ToArray()
                };

            });

            // The grouping and joins are deferred until this ToArray, which enumerates siFormsDef
            // once for each form.
            return result.ToArray();
        }

        /// <summary>
        /// Converts one login analysis into an AssignedAnalysis. anlSpec is keyed by analysis code;
        /// resultSpec is already narrowed to the sample's location and is keyed by analysis code,
        /// then analyte name. A null model gives null.
        /// </summary>
        public static AssignedAnalysis ToAssignedAnalysis(this LoginAnalysisModel model
            , IDictionary<string, IEnumerable<AnalyteSpecificationModel>> anlSpec
            , Dictionary<string, Dictionary<string, ResultSpecificationModel>> resultSpec
            , IEnumerable<SpecFieldDefModel> siFormsDef
            , int timeZoneInMinutes
            , DateTime subDate)
        {
            if (model == null)
            {
                return null;
            }
            // AssignedAnalyst and Analyst are both read from the Analyst field. HoldDays and
            // RHoldDays are fixed at 0 and AMDL is empty. RltSource has no ?? fallback and may
            // stay null.
            var analysis = new AssignedAnalysis
            {
                AnalysisCode = model.AnalysisCode,
                AnalysisName = model.Analyte,
                AssignedAnalyst = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias) ?? "",
                AssignedInstr = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Instrument].QueryAlias) ?? "",
                SIForm = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Siform].QueryAlias) ?? "",
                Price = model.AnalysisFields.TryGetValue<double>(AnalysisMapping.Map[AnalysisField.Price].QueryAlias),
                Dept = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Adept].QueryAlias) ?? "",
                DueDate = model.AnalysisFields.TryGetValue<DateTime>(AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate),
                HoldDays = 0,
                RHoldDays = 0,
                PAMLimits = model.AnalysisFields.TryGetValue<bool>(AnalysisMapping.Map[AnalysisField.Anllimit].QueryAlias),
                Status = (int)model.AnalysisFields.TryGetValue<long>(AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias),
                QABatched = model.AnalysisFields.TryGetValue<bool>(AnalysisMapping.Map[AnalysisField.Qbatched].QueryAlias),
                Validator = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Avaluser].QueryAlias) ?? "",
                Analyst = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias) ?? "",
                ValDate = model.AnalysisFields.TryGetValue<DateTime>(AnalysisMapping.Map[AnalysisField.Avaldate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate),
                AnlNumber = (int)model.AnalysisFields.TryGetValue<long>(AnalysisMapping.Map[AnalysisField.Anum].QueryAlias),
                PriceIsSet = model.AnalysisFields.TryGetValue<bool>(AnalysisMapping.Map[AnalysisField.Apriceset].QueryAlias),
                Qual_Type = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.QualType].QueryAlias) ?? "",
                RDueDate = model.AnalysisFields.TryGetValue<DateTime>(AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate),
                Rlt_Type = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.RltType].QueryAlias) ?? "",
                Rlt2_Type = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Rlt2Type].QueryAlias) ?? "",
                RltSource = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Rltsource].QueryAlias),
                StudyGroupCode = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Sgacode].QueryAlias) ?? "",
                ContainerCode = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Cacode].QueryAlias) ?? "",
                AMDL = ""
            };

            // The non-reportable and non-invoiceable flags come from the first specification
            // listed for this analysis code. If the code is absent, FirstOrDefault on the
            // dictionary returns a default pair whose Value is null, so both flags fall back to
            // false.
            analysis.IsNonReportable = anlSpec.FirstOrDefault(x => model.AnalysisCode == x.Key).Value?.FirstOrDefault()?.NonRep ?? false;
            analysis.IsNonInvoiceable = anlSpec.FirstOrDefault(x => model.AnalysisCode == x.Key).Value?.FirstOrDefault()?.NonInv ?? false;
            // The calculation flags and codes are fixed to false or empty rather than read from
            // the input.
            analysis.IsCalcTrigger = false;
            analysis.IsCalcTarget = false;
            analysis.IsXLCalcTrigger = false;
            analysis.IsXLCalcTarget = false;
            analysis.XLCalculationCode = "";
            analysis.CalculationFunction = "";
            // ModDate falls back to MaxValidDate, unlike the other analysis dates, which fall back
            // to LegacyDefaultDate.
            analysis.ModDate = model.AnalysisFields.TryGetValue<DateTime>(AnalysisMapping.Map[AnalysisField.Amoddate].QueryAlias).Default(ConfigurationConstants.MaxValidDate);
            analysis.ModUser = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Amoduser].QueryAlias) ?? "";
            analysis.AddComponentAnalyte_AddHoc = false;
            analysis.ReportAllComponents = false;
            analysis.ASDate = model.AnalysisFields.TryGetValue<DateTime>(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
            analysis.AEDate = model.AnalysisFields.TryGetValue<DateTime>(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
            analysis.PrepDate = model.AnalysisFields.TryGetValue<DateTime>(AnalysisMapping.Map[AnalysisField.Prepdate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
            analysis.AnlOwner = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Aowner].QueryAlias) ?? "";
            analysis.AnlReadOwner = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Areadowner].QueryAlias) ?? "";
            analysis.NumberOfReplicates = (int)model.AnalysisFields.TryGetValue<long>(AnalysisMapping.Map[AnalysisField.Noofreplicates].QueryAlias);
            analysis.ReplicateMethod = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Replicatemethod].QueryAlias) ?? "";
            analysis.ARef = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.ResultMethod].QueryAlias) ?? "";
            analysis.SelectReplicateFrom = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Repselection].QueryAlias) ?? "";
            // One comment numbered 1 is always sent, just as for the sample.
            analysis.TheComments = new[] { new Comment {
                    CommentNumber = 1,
                    TheComment = model.AnalysisFields.TryGetValue<string>(AnalysisMapping.Map[AnalysisField.Comment].QueryAlias) ?? ""
                } };
            // Analysis SI forms use the same definition-driven builder as sample forms.
            analysis.AnlSIForms = model.SpecialFields.ToSIForm(siFormsDef);
            // Component analytes are built only when both anlSpec and the location's resultSpec
            // contain this analysis code. If either lacks the code, the analysis gets an empty
            // array.
            analysis.Analytes = resultSpec.ContainsKey(model.AnalysisCode) && anlSpec.ContainsKey(model.AnalysisCode) ?
                GetComponentAnalytes(anlSpec[model.AnalysisCode], resultSpec[model.AnalysisCode], subDate).ToArray()
                : new ComponentAnalyte[] { };
            //DocObjects
            var documentObjects = new List<DocumentObject>();
            // Attachments are numbered from 1 within this analysis, independently of the sample's
            // own numbering. Each one carries the analysis code in ACode.
            var docNumber = 1;
            if (model.AttachmentsAdded != null && model.AttachmentsAdded.Any())
            {
                foreach (var att in model.AttachmentsAdded)
                {
                    var document = new DocumentObject
                    {
                        ObjectType = "SAMPLE|ANALYSIS",
                        DocObjectAssociationType = DocumentObjectAssociationType.Attach,
                        DocumentDescription = att.Description,
                        DocumentNumber = docNumber++,
                        OriginalFileSpecification = att.Id,
                        SampleNo = model.SampleId,
                        ACode = model.AnalysisCode,
                        GroupID = ""
                    };
                    documentObjects.Add(document);
                }
            }
            analysis.DocObjects = documentObjects.ToArray();
            //Container related if container related
            analysis.ContainerHeaderACode = "";
            // All four container fields, including ContainerHeaderACode above, are sent as empty
            // strings.
            analysis.ContainerSize = "";
            analysis.ContainerType = "";
            analysis.Preservative = "";
            return analysis;
        }
        #endregion
        /// <summary>
        /// Makes one component analyte per specification, in specification order, each with a
        /// single result. That result is built from a new LoginResultModel, so no values come from
        /// the login request; its limits come from resultSpec looked up by analyte name. The
        /// indexer throws KeyNotFoundException for an analyte name with no entry, so every analyte
        /// in anlSpec needs a result specification. The Select is lazy and runs when the caller
        /// calls ToArray.
        /// </summary>
        private static IEnumerable<ComponentAnalyte> GetComponentAnalytes(
            IEnumerable<AnalyteSpecificationModel> anlSpec,
            Dictionary<string, ResultSpecificationModel> resultSpec,
            DateTime subDate)
        {
            return anlSpec.Select(s =>
            {
                // A missing AnlNum becomes 0, and a missing MDL, PQL or unit becomes empty;
                // abbreviation and CAS number are always empty.
                var analyte = new ComponentAnalyte
                {
                    AnalyteName = s.AnlName,
                    AnlNum = s.AnlNum ?? 0,
                    AnlAbbr = "",
                    AnlMDL = s.AnlMdl ?? "",
                    CasNumb = "",
                    AnlPQL = s.AnlPql ?? "",
                    AnlUnit = s.AnlUnit ?? ""
                };
                analyte.Results = new ComponentResult[]
                {
                    new LoginResultModel().ToComponentResult(resultSpec[s.AnlName], subDate)
                };
                return analyte;
            });
        }

        #region To Component results
        /// <summary>
        /// Builds a component result from the result fields plus, when one is given, its
        /// specification limits. A null model gives null. Missing text becomes empty and missing
        /// dates fall back to LegacyDefaultDate, except RModDate, which falls back to the sample's
        /// submitted date.
        /// </summary>
        public static ComponentResult ToComponentResult(this LoginResultModel model, ResultSpecificationModel resultSpec, DateTime subDate)
        {
            if (model == null)
            {
                return null;
            }
            var result = new ComponentResult();
            result.Result = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Result].QueryAlias) ?? "";
            result.Result2 = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.SecondaryResult].QueryAlias) ?? "";
            result.Qualify = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Qualifier].QueryAlias) ?? "";
            result.MDL = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Mdl].QueryAlias) ?? "";
            // Violation type, result number, replicate number and checksum version are read as
            // long and narrowed to int.
            result.VIOLType = (int)model.ResultFields.TryGetValue<long>(ResultMapping.Map[ResultField.ViolationType].QueryAlias);
            result.VIOLValue = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.ViolationValue].QueryAlias) ?? "";
            result.VIOLUser = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.ViolationUser].QueryAlias) ?? "";
            result.VIOLDate = model.ResultFields.TryGetValue<DateTime>(ResultMapping.Map[ResultField.ViolationDate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
            result.RLTNumber = (int)model.ResultFields.TryGetValue<long>(ResultMapping.Map[ResultField.RltNum].QueryAlias);
            result.RModDate = model.ResultFields.TryGetValue<DateTime>(ResultMapping.Map[ResultField.ResultModDate].QueryAlias).Default(subDate);
            result.RModUser = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.ResultModUser].QueryAlias) ?? "";
            result.DILFactor = model.ResultFields.TryGetValue<double>(ResultMapping.Map[ResultField.DilutionFactor].QueryAlias);
            result.RawResult = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.RawResult].QueryAlias) ?? "";
            result.StartDate = model.ResultFields.TryGetValue<DateTime>(ResultMapping.Map[ResultField.StartDate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
            result.EndDate = model.ResultFields.TryGetValue<DateTime>(ResultMapping.Map[ResultField.EndDate].QueryAlias).Default(ConfigurationConstants.LegacyDefaultDate);
            result.Analyst = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Analyst].QueryAlias) ?? "";
            result.PQL = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Pql].QueryAlias) ?? "";
            result.RawMDL = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.RawMdl].QueryAlias) ?? "";
            result.RawPQL = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.RawPql].QueryAlias) ?? "";
            result.RLTUnit = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Unit].QueryAlias) ?? "";
            result.RLTSource = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.ResultSource].QueryAlias) ?? "";
            result.ResultPart = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.ResultPart].QueryAlias) ?? "";
            result.ReplNum = (int)model.ResultFields.TryGetValue<long>(ResultMapping.Map[ResultField.ReplNum].QueryAlias);
            result.ResultChecksum = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Resultchecksum].QueryAlias) ?? "";
            result.ChecksumVersion = (int)model.ResultFields.TryGetValue<long>(ResultMapping.Map[ResultField.Checksumversion].QueryAlias);
            result.ARef = model.ResultFields.TryGetValue<string>(ResultMapping.Map[ResultField.Method].QueryAlias) ?? "";

            // With a specification, five entries are sent in a fixed order: LSPEC, USPEC, LWARN,
            // UWARN, TARGET. The four limits are converted by TypeUtils.Cast to nullable decimal
            // and replaced by 0 when that gives null, so a missing lower limit is sent as 0.
            // TARGET carries the text target instead of a number.
            if (resultSpec != null)
            {
                result.ResultSpecs = new ResultSpec[]
                {
                    new ResultSpec
                    {
                        SpecName = "LSPEC",
                        SpecType = "",
                        NumValue1 = Priletor.Online.Common.Utils.TypeUtils.Cast<decimal?>(resultSpec.LowerSpecification) ?? 0,
                        TextValue = "",
                        ResultPart = ""
                    },
                    new ResultSpec
                    {
                        SpecName = "USPEC",
                        SpecType = "",
                        NumValue1 = Priletor.Online.Common.Utils.TypeUtils.Cast<decimal?>(resultSpec.UpperSpecification) ?? 0,
                        TextValue = "",
                        ResultPart = ""
                    },
                    new ResultSpec
                    {
                        SpecName = "LWARN",
                        SpecType = "",
                        NumValue1 = Priletor.Online.Common.Utils.TypeUtils.Cast<decimal?>(resultSpec.LowerWarning) ?? 0,
                        TextValue = "",
                        ResultPart = ""
                    },
                    new ResultSpec()
                    {
                        SpecName = "UWARN",
                        SpecType = "",
                        NumValue1 = Priletor.Online.Common.Utils.TypeUtils.Cast<decimal?>(resultSpec.UpperWarning) ?? 0,
                        TextValue = "",
                        ResultPart = ""
                    },
                    new ResultSpec()
                    {
                        SpecName = "TARGET",
                        SpecType = "",
                        TextValue = resultSpec.Target ?? "",
                        ResultPart = ""
                    }
                };
            }
            else
            {
                // Without a specification the result carries an empty spec array, not null.
                result.ResultSpecs = new ResultSpec[] { };
            }

            // Replicate results and comments always start empty.
            result.ReplicateResults = new ReplicateResult[] { };
            result.Comments = new Comment[] { };

            return result;
        }

        #endregion

        #region To SampleLoginConfigTemplateModel
        /// <summary>
        /// Builds the sample-login template model. Each configured sample, location-search and
        /// analysis-search row is kept and joined to the field catalogue for its title and
        /// user-field settings, and it takes its mapping name from the field maps. The remaining
        /// template settings are copied across. A null template gives null.
        /// </summary>
        public static SampleLoginConfigTemplateModel ToModel(this SampleLoginConfigurationTemplate template
            , IEnumerable<FieldModel> fields
            , string[] availableStates)
        {
            if (template == null)
            {
                return null;
            }

            // Columns from TempTableMap are added as catalogue entries under the table name
            // TEMP_TABLE, so configuration rows for that table can find a title through the same
            // join.
            var tempTableFields = SampleMapping.TempTableMap.Select(x =>
                new FieldModel
                {
                    TableName = "TEMP_TABLE",
                    ColumnName = x.Value.ColumnName,
                    FieldName = x.Value.WebName
                });

            // The group join keeps every configuration row, matching table name plus FieldName
            // against catalogue table name plus ColumnName. A row with no match gets an empty
            // group, so its field below is null.
            var groupJoinSamples = from sf in template.SampleLoginConfiguration
                                   join f in fields.Union(tempTableFields) on
                                       new { sf.TableName, sf.FieldName }
                                       equals
                                       new { TableName = f.TableName, FieldName = f.ColumnName }
                                       into gr
                                   select new
                                   {
                                       SampleField = sf,
                                       Fields = gr
                                   };

            // Built over SampleMapping with WebName and ColumnName as its two map types; each
            // location name is passed through it twice below.
            var sampleRelativeMapper = new FieldMapping<SampleField>(FieldMapType.WebName, FieldMapType.ColumnName, SampleMapping.Map);

            // Location rows whose Name starts with LOCLIST. are matched in the SAMPLE table, using
            // the rest of the name passed twice through the sample mapper. All other rows are
            // matched in SUSERFLDS with USERFLDS. removed. Replace removes every occurrence of
            // that text, not only a leading one.
            var groupJoinLocations = from lf in template.LocationListSearchConfiguration
                                     join f in fields.Where(f => f.TableName == "SAMPLE" || f.TableName == "SUSERFLDS") on
                                     new
                                     {
                                         TableName = (lf.Name.StartsWith("LOCLIST.") ? "SAMPLE" : "SUSERFLDS"),
                                         FieldName = (
                                            lf.Name.StartsWith("LOCLIST.")
                                            ? sampleRelativeMapper[sampleRelativeMapper[lf.Name.Replace("LOCLIST.", "")]]
                                            : lf.Name.Replace("USERFLDS.", ""))
                                     }
                                         equals
                                     new
                                     {
                                         // Only the catalogue side is upper-cased, so a row
                                         // matches only if its own table and field names are
                                         // already upper case.
                                         TableName = f.TableName.ToUpper(),
                                         FieldName = f.ColumnName.ToUpper()
                                     }
                                         into gr
                                     select new
                                     {
                                         LocationField = lf,
                                         Fields = gr
                                     };

            var analysisReletiveMapper = new FieldMapping<AnalysisField>(FieldMapType.WebName, FieldMapType.ColumnName, AnalysisMapping.Map);

            // Analysis search rows match ANALYSIS catalogue entries whose ColumnName equals the
            // row name passed twice through the analysis mapper. The join compares the strings
            // with case sensitivity.
            var groupJoinAnalyses = from af in template.AnalysisSearchConfiguration
                                    join f in fields.Where(f => f.TableName == "ANALYSIS") on
                                    analysisReletiveMapper[analysisReletiveMapper[af.Name]]
                                        equals
                                    f.ColumnName
                                        into gr
                                    select new
                                    {
                                        AnlListField = af,
                                        Fields = gr
                                    };

            // These three mappers translate between ColumnName and QueryAlias for the sample,
            // location and analysis-list maps, and they supply each row's MappingFieldName.
            var sampleMapper = new FieldMapping<SampleField>(FieldMapType.ColumnName, FieldMapType.QueryAlias, SampleMapping.Map);
            var locationMapper = new FieldMapping<LocationFields>(FieldMapType.ColumnName, FieldMapType.QueryAlias, LocationMapping.Map);
            var anlListMapper = new FieldMapping<AnlListField>(FieldMapType.ColumnName, FieldMapType.QueryAlias, AnlListMapping.Map);
            // The joins run here through the ToArray calls. The initial state is kept only if it
            // is non-empty and listed in availableStates; otherwise, including when
            // availableStates is null, SAMP_NOT_READY is used. For example, a stored state X with
            // availableStates holding only SAMP_NOT_READY gives SAMP_NOT_READY.
            return new SampleLoginConfigTemplateModel
            {
                SampleLoginConfiguration = groupJoinSamples.Select(g =>
                {
                    // Each row is copied by the configuration ToModel overload above, which also
                    // applies the DCOPY default alias.
                    var model = g.SampleField.ToModel();
                    var field = g.Fields.FirstOrDefault();
                    // The mapper result wins, and the catalogue FieldName is used only when the
                    // mapper gives null. With no catalogue match, both that fallback and
                    // FriendlyFieldName stay null.
                    model.MappingFieldName = sampleMapper[sampleMapper[g.SampleField.FieldName]] ?? field?.FieldName;
                    model.FriendlyFieldName = field?.Title;
                    // A pick-list value equal to the placeholder text -----Select----- is turned
                    // into null; any other value is kept.
                    model.SelectPickListValue = model.SelectPickListValue == "-----Select-----" ? null : model.SelectPickListValue;
                    // User-field settings are attached only when the matched catalogue entry is a
                    // user field. The data type title comes from SampleConverter.GetJointType.
                    if (field?.IsUserField == true)
                    {
                        model.UserFieldConfig = new UserFieldConfig
                        {
                            DataLength = field.DataLength,
                            DataType = Priletor.Online.DirectQuery.Converters.SampleConverter.GetJointType(field).GetTitle(),
                            IsNullable = field.IsNullable
                        };
                    }
                    return model;
                }).ToArray(),
                LocationListSearchConfiguration = groupJoinLocations.Select(g =>
                {
                    var model = g.LocationField.ToModel();
                    var field = g.Fields.FirstOrDefault();
                    // LOCLIST. rows take their mapping name from the location mapper. User-field
                    // rows take the catalogue FieldName, which is null when the join found
                    // nothing.
                    model.MappingFieldName = g.LocationField.Name.StartsWith("LOCLIST.")
                            ? locationMapper[locationMapper[g.LocationField.Name.Replace("LOCLIST.", "")]]
                            : field?.FieldName;
                    model.FriendlyFieldName = field?.Title;
                    if (field?.IsUserField == true)
                    {
                        model.UserFieldConfig = new UserFieldConfig
                        {
                            DataLength = field.DataLength,
                            DataType = Priletor.Online.DirectQuery.Converters.SampleConverter.GetJointType(field).GetTitle(),
                            IsNullable = field.IsNullable
                        };
                    }
                    return model;
                }).ToArray(),
                AnalysisSearchConfiguration = groupJoinAnalyses.Select(g =>
               {
                   var model = g.AnlListField.ToModel();
                   var field = g.Fields.FirstOrDefault();
                   // Analysis rows always take the mapper's name, with no fallback to the
                   // catalogue entry.
                   model.MappingFieldName = anlListMapper[anlListMapper[g.AnlListField.Name]];
                   model.FriendlyFieldName = field?.Title;
                   return model;
               }).ToArray(),
                LoggedSampleStatusConfiguration = template.LoggedSampleStatusConfiguration,
                PaperworkConfiguration = template.PaperworkConfiguration,
                UserPrograms = template.UserPrograms,
                GroupConfiguration = template.GroupConfiguration,
                DateTimeSampleConfiguration = template.DateTimeSampleConfiguration,
                MaximumSamples = template.MaximumSamples,
                FieldsFrozen = template.FieldsFrozen,
                DistanceLimit = template.DistanceLimit,
                InitialState = new InitialState()
                {
                    State = (!string.IsNullOrEmpty(template.InitialState?.State)
                        && availableStates != null
                        && availableStates.Contains(template.InitialState.State)) ? template.InitialState.State : "SAMP_NOT_READY"
                },
            };
        }
        #endregion
    }
}
