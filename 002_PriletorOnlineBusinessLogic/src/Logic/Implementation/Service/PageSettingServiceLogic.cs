/*
 * Keeps the stored user-defined field records in step with the live column list from the
 * user-fields query, and also exposes that live list. UpdateUserFields reads the actual columns
 * and loads the saved Field entities. It creates entities for new columns and links them to
 * several customizable pages. It then copies changed attributes onto saved entities, removes saved
 * entities whose column is gone, and ends with one SaveChanges call. Columns are matched on table
 * name plus column name. GetDisplayMode and EqualUserField supply the display mode and the change
 * test used during that sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract.Service;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Service
{
    public class PageSettingServiceLogic : IPageSettingServiceLogic
    {
        #region Fields

        private readonly IPageFieldServiceRepository _pageFieldRepository;

        private readonly IFieldServiceRepository _fieldRepository;

        private readonly IPageServiceRepository _pageRepository;

        /// <summary>
        /// Source of the live column list. Both public methods check it for null before use.
        /// </summary>
        private readonly IUserFieldsQueries _userFieldsQueries;
        #endregion

        #region Constructor

        public PageSettingServiceLogic(
            IUserFieldsQueries userFieldsQueries,
            IPageFieldServiceRepository pageFieldRepository,
            IFieldServiceRepository fieldRepository,
            IPageServiceRepository pageRepository)
        {
            _userFieldsQueries = userFieldsQueries;
            _pageFieldRepository = pageFieldRepository;
            _fieldRepository = fieldRepository;
            _pageRepository = pageRepository;
        }

        #endregion

        #region Methods
        public async Task UpdateUserFields(ConnectionInfo connectionInfo)
        {
            // The constructor stores its arguments without checking them, so a null dependency is
            // only reported here, on first use, with the parameter names shown in these messages.
            if (_userFieldsQueries == null)
                throw new ArgumentNullException(
                    "userFieldsQueries",
                    "An unsuitable class constructor or parameter of the constructor is null.");
            if (_fieldRepository == null)
                throw new ArgumentNullException(
                    "userFieldRepository",
                    "An unsuitable class constructor or parameter of the constructor is null.");

            var actualUserFields = await _userFieldsQueries.GetAsync(connectionInfo);
            // Builds FieldName as lower-case "table_column". For example, TableName "SUSERFLDS"
            // and ColumnName "HSEC" give "suserflds_hsec", the form the exclusion filter and
            // GetDisplayMode compare against. ToArray makes the projection run once for the
            // repeated Any and Join scans below.
            var actualFields = actualUserFields.Select(uf => new FieldModel
            {
                TableName = uf.TableName,
                ColumnId = uf.ColumnId,
                ColumnName = uf.ColumnName,
                DataType = uf.DataType,
                DataLength = uf.DataLength,
                IsNullable = uf.IsNullable,
                FriendlyFieldName = uf.FriendlyFieldName,
                FieldName = $"{uf.TableName}_{uf.ColumnName}".ToLower()
            }).ToArray();

            // These tracked entities are the ones later updated or removed. Matching against
            // actual columns uses ordinal, case-sensitive string equality on TableName and
            // ColumnName.
            var savedFields = await _fieldRepository.GetUserFieldsAsync(connectionInfo);
            // A column with no saved counterpart gets a new entity from the repository, filled by
            // the converter and marked as a user field with a UTC creation time. ToArray fixes the
            // set, so every page link below refers to the same instances; a lazy query would call
            // Create again on each enumeration.
            Field[] newFields = actualFields.Where(af => !savedFields.Any(sf => af.TableName == sf.TableName
                                                                                && af.ColumnName == sf.ColumnName))
                .Select(f =>
                {
                    var entity = _fieldRepository.Create(connectionInfo);
                    PageSettingConverter.ToEntity(f, entity);
                    entity.DisplayMode = GetDisplayMode(f);
                    entity.IsUserField = true;
                    entity.CreatedOn = DateTime.UtcNow;
                    return entity;
                }).ToArray();

            if (newFields.Any())
            {
                // The two excluded names still get Field entities but no page links. This filter
                // is lazy and is re-run for each page, always over the same newFields array.
                var userFields = newFields.Where(f => f.FieldName != "suserflds_hsec" && f.FieldName != "suserflds_sampno");

                //Add new common user fields for Explorer page
                var explorerPage = _pageRepository
                    .GetByName(CustomizablePage.Explorer.GetTitle().ToLower(), connectionInfo);
                // Each page is looked up by the lower-cased title of its enum value. When the page
                // does not exist, or every new field was excluded, that page is skipped. The same
                // pattern repeats for the six pages below.
                if (explorerPage != null && userFields.Any())
                {
                    // Every PageField references one of the shared Field entities created above,
                    // so one new field can be linked to up to six pages.
                    var explorerPagesFields = userFields
                        .Select(f => new PageField
                        {
                            Page = explorerPage,
                            Field = f,
                            CreatedOn = DateTime.UtcNow
                        });
                    // Only staged here; the method's single save call comes at the end.
                    _pageFieldRepository.AddPageFields(explorerPagesFields, connectionInfo);
                }

                //Add new common user fields for Template Sample Details page
                var templateSampleDetailsPage = _pageRepository
                    .GetByName(CustomizablePage.TemplateSampleDetails.GetTitle().ToLower(), connectionInfo);
                if (templateSampleDetailsPage != null && userFields.Any())
                {
                    var templateSampleDetailsPageFields = userFields
                        .Select(f => new PageField
                        {
                            Page = templateSampleDetailsPage,
                            Field = f,
                            CreatedOn = DateTime.UtcNow
                        });
                    _pageFieldRepository.AddPageFields(templateSampleDetailsPageFields, connectionInfo);
                }

                //Add new common user fields for Template Sample Mobile page
                var templateSampleMobilePage = _pageRepository
                    .GetByName(CustomizablePage.TemplateSampleMobile.GetTitle().ToLower(), connectionInfo);
                if (templateSampleMobilePage != null && userFields.Any())
                {
                    var templateSampleMobilePageFields = userFields
                        .Select(f => new PageField
                        {
                            Page = templateSampleMobilePage,
                            Field = f,
                            CreatedOn = DateTime.UtcNow
                        });
                    _pageFieldRepository.AddPageFields(templateSampleMobilePageFields, connectionInfo);
                }

                //Add new common user fields for Template Sample Tablet page
                var templateSampleTabletPage = _pageRepository
                    .GetByName(CustomizablePage.TemplateSampleTablet.GetTitle().ToLower(), connectionInfo);
                if (templateSampleTabletPage != null && userFields.Any())
                {
                    var templateSampleTabletPageFields = userFields
                        .Select(f => new PageField
                        {
                            Page = templateSampleTabletPage,
                            Field = f,
                            CreatedOn = DateTime.UtcNow
                        });
                    _pageFieldRepository.AddPageFields(templateSampleTabletPageFields, connectionInfo);
                }

                //Add new common user fields for WQ Template Manager page
                var wqManagerSampleTabletPage = _pageRepository
                    .GetByName(CustomizablePage.WqManagerSample.GetTitle().ToLower(), connectionInfo);
                // The lookup uses CustomizablePage.WqManagerSample even though the variable name
                // says Tablet.
                if (wqManagerSampleTabletPage != null && userFields.Any())
                {
                    var wqManagerSampleTabletPageFields = userFields
                        .Select(f => new PageField
                        {
                            Page = wqManagerSampleTabletPage,
                            Field = f,
                            CreatedOn = DateTime.UtcNow
                        });
                    _pageFieldRepository.AddPageFields(wqManagerSampleTabletPageFields, connectionInfo);
                }

                //Add new common user fields for WQ Analysis Manager page
                var wqManagerAnalysisTabletPage = _pageRepository
                    .GetByName(CustomizablePage.WqManagerAnalysis.GetTitle().ToLower(), connectionInfo);
                if (wqManagerAnalysisTabletPage != null && userFields.Any())
                {
                    var wqManagerAnalysisTabletPageFields = userFields
                        .Select(f => new PageField
                        {
                            Page = wqManagerAnalysisTabletPage,
                            Field = f,
                            CreatedOn = DateTime.UtcNow
                        });
                    _pageFieldRepository.AddPageFields(wqManagerAnalysisTabletPageFields, connectionInfo);
                }

                //Add new common user fields for Validate Samples page
                var validateSamplesPage = _pageRepository
                    .GetByName(CustomizablePage.ValidateSamples.GetTitle().ToLower(), connectionInfo);
                // Last of the six page blocks; any page added later needs its own block like
                // these.
                if (validateSamplesPage != null && userFields.Any())
                {
                    var validateSamplesPageFields = userFields
                        .Select(f => new PageField
                        {
                            Page = validateSamplesPage,
                            Field = f,
                            CreatedOn = DateTime.UtcNow
                        });
                    _pageFieldRepository.AddPageFields(validateSamplesPageFields, connectionInfo);
                }
            }

            //Update Changed User fields
            var modifiedFields = savedFields.Join(actualFields,
                        sf => new { sf.TableName, sf.ColumnName },
                        af => new { af.TableName, af.ColumnName },
                        (sf, af) => new { sf, af })
                .Where(x => !EqualUserField(x.sf, x.af));
            // The join pairs each saved field with the actual column that has the same table and
            // column. Pairs that EqualUserField reports as different are updated. For example, a
            // saved DataLength of 20 against an actual 40 keeps the pair and sets 40. Newly
            // created entities are not in savedFields, so they are skipped here.
            foreach (var modifiedField in modifiedFields)
            {
                // TableName and ColumnName are not copied because they are the join key and
                // already equal.
                modifiedField.sf.ColumnId = modifiedField.af.ColumnId;
                modifiedField.sf.DataType = modifiedField.af.DataType;
                modifiedField.sf.DataLength = modifiedField.af.DataLength;
                modifiedField.sf.IsNullable = modifiedField.af.IsNullable;
                modifiedField.sf.FieldName = modifiedField.af.FieldName;
                modifiedField.sf.FriendlyFieldName = modifiedField.af.FriendlyFieldName;
                modifiedField.sf.UpdatedOn = DateTime.UtcNow;
                // Display mode is recomputed because the new FieldName or DataType can change
                // which mode applies.
                modifiedField.sf.DisplayMode = GetDisplayMode(modifiedField.af);
            }

            //Remove Deleted User fields
            var deletedFields = savedFields.Where(sf => !actualFields.Any(af => af.TableName == sf.TableName
                                                                                && af.ColumnName == sf.ColumnName));
            // Saved fields whose table and column no longer appear in the live list are removed.
            // The deferred query is evaluated when RemoveRange enumerates it.
            _fieldRepository.RemoveRange(deletedFields, connectionInfo);

            // The only save call in the method, made after every creation, edit and removal above
            // has been staged.
            await _fieldRepository.SaveChanges(connectionInfo);
        }

        /// <summary>
        /// Returns the query's models as they come, without the lower-case FieldName built in
        /// UpdateUserFields and without touching stored fields.
        /// </summary>
        public async Task<IEnumerable<FieldModel>> GetUserFieldsAsync(ConnectionInfo connectionInfo)
        {
            if (_userFieldsQueries == null)
                throw new ArgumentNullException(
                    "userFieldsQueries",
                    "An unsuitable class constructor or parameter of the constructor is null.");

            return await _userFieldsQueries.GetAsync(connectionInfo);
        }

        /// <summary>
        /// The name check comes first, so that field gets Lookup whatever its type. Otherwise a
        /// DataType starting with "date" in any case, such as "DATETIME", gives DateWithoutTime,
        /// and anything else gives Plain. The result is the lower-cased title.
        /// </summary>
        private string GetDisplayMode(FieldModel userFieldModel)
        {
            if (userFieldModel.FieldName == "suserflds_maillist_ref")
                return DisplayMode.Lookup.GetTitle().ToLower();
            if (userFieldModel.DataType.StartsWith("date", StringComparison.InvariantCultureIgnoreCase))
                return DisplayMode.DateWithoutTime.GetTitle().ToLower();

            return DisplayMode.Plain.GetTitle().ToLower();
        }

        /// <summary>
        /// Compares the six attributes that the update loop copies. TableName and ColumnName are
        /// left out because pairs already match on them. DisplayMode is not compared, so it is
        /// refreshed only when one of these attributes differs.
        /// </summary>
        private bool EqualUserField(Field psField, FieldModel cField)
        {
            return (psField.DataType == cField.DataType)
                   && (psField.DataLength == cField.DataLength)
                   && (psField.FieldName == cField.FieldName)
                   && (psField.FriendlyFieldName == cField.FriendlyFieldName)
                   && (psField.ColumnId == cField.ColumnId)
                   && (cField.IsNullable == psField.IsNullable);
        }

        #endregion
    }
}
