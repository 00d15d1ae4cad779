/*
 * Reads and rewrites per-user column layouts for customizable pages. Page names arrive as titles
 * and are parsed into CustomizablePage; an unrecognised title yields an empty column list on read
 * and leaves everything unchanged on update. Column reads load desktop aliases from the
 * audit-trail queries and pass them to the repositories. An update deletes the user's rows for the
 * page and rebuilds them, with the page's persistent columns first and the caller's columns after,
 * numbered from 1. The rebuilt rows are written by one save on the user-page-field repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class PageSettingLogic : IPageSettingLogic
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IUserPageFieldRepository _userPageFieldRepository;
        private readonly IUserFieldRepository _userFieldRepository;
        private readonly IPageFieldRepository _pageFieldRepository;
        private readonly IFieldRepository _fieldRepository;
        private readonly IPageRepository _pageRepository;
        private readonly IAuditTrailQueries _auditTrailQueries;

        private readonly IUserFieldsQueries _userFieldsQueries;


        /// <summary>
        /// Assigns every dependency field except the user-fields query object.
        /// </summary>
        public PageSettingLogic(IApplicationContext applicationContext,
                                    IUserPageFieldRepository userPageFieldRepository,
                                    IUserFieldRepository userFieldRepository,
                                    IPageFieldRepository pageFieldRepository,
                                    IFieldRepository fieldRepository,
                                    IPageRepository pageRepository,
                                    IAuditTrailQueries auditTrailQueries)
        {
            _applicationContext = applicationContext;
            _userPageFieldRepository = userPageFieldRepository;
            _userFieldRepository = userFieldRepository;
            _pageFieldRepository = pageFieldRepository;
            _fieldRepository = fieldRepository;
            _pageRepository = pageRepository;
            _auditTrailQueries = auditTrailQueries;
        }

        /// <summary>
        /// Assigns only the user-fields query object and the page-field, field and page
        /// repositories; the other dependency fields are left unset.
        /// </summary>
        public PageSettingLogic(IUserFieldsQueries userFieldsQueries,
                                IPageFieldRepository pageFieldRepository,
                                IFieldRepository fieldRepository,
                                IPageRepository pageRepository)
        {
            _userFieldsQueries = userFieldsQueries;
            _pageFieldRepository = pageFieldRepository;
            _fieldRepository = fieldRepository;
            _pageRepository = pageRepository;
        }

        public async Task<IEnumerable<UserPageFieldModel>> GetAsync(int? userId, string pageName)
        {
            // Aliases are loaded on each call and handed to the repository together with the
            // possibly null userId and the raw page name.
            var desktopAliases = _auditTrailQueries.GetDesktopAliases();
            
            return await _userPageFieldRepository.GetAsync(userId, pageName, desktopAliases);
        }

        public async Task<IEnumerable<FieldModel>> GetColumnOptionsAsync(string pageName)
        {
            var parsedPageName = EnumUtils.TryGetByTitle(pageName, out CustomizablePage parsedPage);

            // An unknown title returns an empty list instead of throwing.
            if (!parsedPageName)
            {
                return new List<FieldModel>();
            }
            
            var desktopAliases = _auditTrailQueries.GetDesktopAliases();
            
            // Enum values at or after TemplateAnalysisDetails ask the field repository for column
            // options by title; every earlier page goes through GetColumnsAsync with its extra
            // named columns.
            var result = parsedPage >= CustomizablePage.TemplateAnalysisDetails ? 
                                await _fieldRepository.GetColumnOptionsAsync(parsedPage.GetTitle(), desktopAliases):
                                await GetColumnsAsync(parsedPage, desktopAliases);

            return result.ToList();
        }

        private async Task<IEnumerable<FieldModel>> GetColumnsAsync(CustomizablePage page, IEnumerable<AliasItemNameModel> desktopAliases)
        {
            // Named columns passed to the field repository: WqManagerSample asks for dueStatus and
            // currentState, WqManagerAnalysis for dueStatus only, and any other page passes an
            // empty list.
            var columnNames = new List<string>();
            
            switch (page)
            {
                case CustomizablePage.WqManagerSample:
                    columnNames.Add("dueStatus");
                    columnNames.Add("currentState");
                    break;
                case CustomizablePage.WqManagerAnalysis:
                    columnNames.Add("dueStatus");
                    break;
            }
            
            return (await _fieldRepository.GetAsync(page.GetTitle(), desktopAliases, columnNames)).ToList();
        }

        public async Task UpdateAsync(int userId, string pageName, IEnumerable<UserPageFieldModel> userPageFieldModels)
        {
            var parsedPageName = EnumUtils.TryGetByTitle(pageName, out CustomizablePage parsedPage);

            if (parsedPageName)
            {
                // Existing rows for this user and page are removed before the rebuild, so the
                // saved layout is exactly the list built below; if the title does not parse,
                // nothing is deleted.
                await _userPageFieldRepository.DeleteRange(userId, parsedPage);

                // These are the page's fields; loop entries whose PageFieldId matches none of
                // their Ids are skipped.
                var persistentColumns = await _pageFieldRepository.GetByPageAsync(pageName);

                var customizableUserPageFieldModels = await _userPageFieldRepository.GetPersistentColumns(pageName);

                // Persistent columns come first with the field's own friendly name, and caller
                // entries with the same Ids are dropped, so a persistent column keeps its name and
                // appears once; the caller's other entries follow in their given order.
                userPageFieldModels = customizableUserPageFieldModels.Select(x => new UserPageFieldModel
                {
                    PageFieldId = x.Id,
                    FriendlyFieldName = x.Field.FriendlyFieldName
                }).Union(userPageFieldModels.Where(x => !customizableUserPageFieldModels.Select(y => y.Id).Contains(x.PageFieldId)));

                // Order numbers count only rows actually created: for entries with PageFieldIds 5,
                // 9, 7 where 9 is not a page field, 5 gets 1 and 7 gets 2.
                var orderNumber = 1;

                var pagesForCreatingFields = new List<CustomizablePage>
                {
                    CustomizablePage.WqManagerSample,
                    CustomizablePage.WqManagerAnalysis
                };

                foreach (var userPageField in userPageFieldModels)
                {
                    var pageField = persistentColumns.FirstOrDefault(x => x.Id == userPageField.PageFieldId);

                    if (pageField == null)
                    {
                        continue;
                    }

                    // For pages other than WqManagerSample and WqManagerAnalysis, a user field is
                    // also created, carrying the page field's FieldId and the entry's friendly
                    // name.
                    if (!pagesForCreatingFields.Contains(parsedPage))
                    {
                        var userField = _userFieldRepository.Create();

                        userField.FieldId = pageField.FieldId;
                        userField.FriendlyFieldName = userPageField.FriendlyFieldName;
                        userField.UserId = userId;
                        // CreatedBy records the acting user from the application context, which
                        // can differ from userId, the owner of the layout.
                        userField.CreatedBy = _applicationContext.UserId;
                        userField.CreatedOn = DateTime.UtcNow;
                    }

                    var userPage = _userPageFieldRepository.Create();

                    userPage.PageFieldId = userPageField.PageFieldId;
                    userPage.UserId = userId;
                    userPage.OrderNumber = orderNumber;
                    userPage.CreatedBy = _applicationContext.UserId;
                    userPage.CreatedOn = DateTime.UtcNow;

                    orderNumber++;
                }

                // Changes are persisted with a single save after the loop, once every row has been
                // created.
                await _userPageFieldRepository.SaveAsync();
            }
        }
    }
}
