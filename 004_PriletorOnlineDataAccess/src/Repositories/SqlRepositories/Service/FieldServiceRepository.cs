/*
 * Reads, creates, saves and deletes Field entities through a context that the injected factory
 * supplies per connection. Create and RemoveRange only stage changes in that context. SaveChanges
 * then writes whatever is staged in the context returned for the same connection info. RemoveRange
 * also stages the deletion of every row that points at the removed fields, so that the rows go
 * together.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract.Service;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Service
{
    public class FieldServiceRepository : IFieldServiceRepository
    {
        private readonly IContextFactory contextFactory;

        public FieldServiceRepository(IContextFactory contextFactory)
        {
            this.contextFactory = contextFactory;
        }

        public async Task<IEnumerable<Field>> GetUserFieldsAsync(ConnectionInfo connectionInfo)
        {
            // The IsUserField filter runs in the database, and only the matching fields are loaded
            // into the list.
            return await contextFactory.GetContextOnce(connectionInfo).Fields.Where(f => f.IsUserField)
                .ToListAsync();
        }

        public Field Create(ConnectionInfo connectionInfo)
        {
            var context = contextFactory.GetContextOnce(connectionInfo);
            // Set.Create asks Entity Framework for the instance, which may be a proxy, rather than
            // calling new Field(). Add marks it as Added, so the database insert happens only on
            // the next SaveChanges.
            var field = context.Set<Field>().Create();
            context.Set<Field>().Add(field);
            return field;
        }

        public async Task SaveChanges(ConnectionInfo connectionInfo)
        {
            await contextFactory.GetContextOnce(connectionInfo).SaveChangesAsync();
        }

        public void RemoveRange(IEnumerable<Field> fieldsToRemove, ConnectionInfo connectionInfo)
        {
            var context = contextFactory.GetContextOnce(connectionInfo);
            // fieldIds is deferred, so each query below turns it into an IN list of ids when
            // RemoveRange runs that query.
            var fieldIds = fieldsToRemove.Select(f => f.Id);

            // Rows are found by following each link to the field's Id, and are marked for deletion
            // in this order: page-field links first, then UserFields, PageFields, and finally the
            // fields themselves.
            var viewTemplatePageFields =
                context.ViewTemplatePageFields
                    .Where(x => fieldIds
                        .Contains(x.PageField.Field.Id));
            context.ViewTemplatePageFields.RemoveRange(viewTemplatePageFields);

            var userPageFields = context.UserPageFields.Where(upf => fieldIds.Contains(upf.PageField.Field.Id));
            context.UserPageFields.RemoveRange(userPageFields);

            var userPageFilters = context.UserPageFilters.Where(upf => fieldIds.Contains(upf.PageField.Field.Id));
            context.UserPageFilters.RemoveRange(userPageFilters);

            var userFields = context.UserFields.Where(uf => fieldIds.Contains(uf.Field.Id));
            context.UserFields.RemoveRange(userFields);

            var pageFields = context.PageFields.Where(pf => fieldIds.Contains(pf.Field.Id));
            context.PageFields.RemoveRange(pageFields);

            context.Fields.RemoveRange(fieldsToRemove);
        }
    }
}
