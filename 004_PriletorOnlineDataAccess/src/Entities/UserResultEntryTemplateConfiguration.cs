/*
 * Maps the UserResultEntryTemplate entity onto the CIM_UserResultEntryTemplates table through the
 * INameResolver. The table has no generated identity: rows are keyed by the pair of a user and a
 * template key. It has no relationships and keeps only creation audit columns, with no update
 * columns.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Data.Entity.ModelConfiguration.Configuration.Types;
using System.Data.Entity.ModelConfiguration.Configuration.Properties.Primitive;
using System.Data.Entity.Spatial;

namespace Priletor.Online.DataAccess.Entities
{
	public class UserResultEntryTemplateConfiguration : EntityTypeConfiguration<UserResultEntryTemplate>
	{
		public UserResultEntryTemplateConfiguration(INameResolver resolver)
		{
			ToTable(resolver.ResolveTableName(@"CIM_UserResultEntryTemplates"), resolver.ResolveSchema(@"dbo", @"CIM_UserResultEntryTemplates"));
			// The key is composite, with UserId first and TemplateKey second, so one user can own
			// many templates but each key at most once; a second row with the same pair is
			// refused.
			HasKey(x => new { x.UserId, x.TemplateKey });

			// Primary Key
			Property(x => x.UserId)
				.HasColumnName(resolver.ResolveColumnName(@"UserId", @"CIM_UserResultEntryTemplates"))
				.IsRequired()
				.HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
			// Both key parts use DatabaseGeneratedOption.None, so the caller must set them before
			// insert; TemplateKey is also limited to 50 characters.
			Property(x => x.TemplateKey)
				.HasColumnName(resolver.ResolveColumnName(@"TemplateKey", @"CIM_UserResultEntryTemplates"))
				.IsRequired()
				.HasMaxLength(50)
				.HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);

			// Properties
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedOn", @"CIM_UserResultEntryTemplates"))
				.IsRequired();
			// CreatedBy may be null, but CreatedOn must be set.
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedBy", @"CIM_UserResultEntryTemplates"))
				.IsOptional();
		}
	}
}
