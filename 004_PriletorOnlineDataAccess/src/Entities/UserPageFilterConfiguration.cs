/*
 * Maps the UserPageFilter entity onto the CIM_UserPageFilters table, sending every name through
 * the INameResolver as the other configurations do. Each filter row has a generated Id, a required
 * UserId and a required PageFieldId. Its one relationship ties every filter to a PageField and
 * makes it appear in that field's UserPageFilters collection. Cascade delete is off, so a page
 * field that filters still point at cannot be deleted until those filters are removed.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Data.Entity.ModelConfiguration.Configuration.Types;
using System.Data.Entity.ModelConfiguration.Configuration.Properties.Primitive;
using System.Data.Entity.Spatial;

namespace Priletor.Online.DataAccess.Entities
{
	public class UserPageFilterConfiguration : EntityTypeConfiguration<UserPageFilter>
	{
		public UserPageFilterConfiguration(INameResolver resolver)
		{
			ToTable(resolver.ResolveTableName(@"CIM_UserPageFilters"), resolver.ResolveSchema(@"dbo", @"CIM_UserPageFilters"));
			HasKey(x => x.Id);

			// Primary Key
			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName(@"Id", @"CIM_UserPageFilters"))
				.IsRequired()
				.HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);

			// Properties
			Property(x => x.UserId)
				.HasColumnName(resolver.ResolveColumnName(@"UserId", @"CIM_UserPageFilters"))
				.IsRequired();
			// PageFieldId is NOT NULL and is the foreign key of the required PageField
			// relationship, so every filter must reference an existing page field when it is
			// saved.
			Property(x => x.PageFieldId)
				.HasColumnName(resolver.ResolveColumnName(@"PageFieldId", @"CIM_UserPageFilters"))
				.IsRequired();
			// CreatedOn is required, while the creator and both update columns may stay null.
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedOn", @"CIM_UserPageFilters"))
				.IsRequired();
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedBy", @"CIM_UserPageFilters"))
				.IsOptional();
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedOn", @"CIM_UserPageFilters"))
				.IsOptional();
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedBy", @"CIM_UserPageFilters"))
				.IsOptional();

			// Foreign Keys
			HasRequired(a => a.PageField)
				.WithMany(b => b.UserPageFilters)
				.HasForeignKey(c => c.PageFieldId)
				.WillCascadeOnDelete(false);
		}
	}
}
