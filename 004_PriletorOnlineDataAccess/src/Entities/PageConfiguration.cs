/*
 * Maps Page onto CIM_Pages for Entity Framework 6 through the injected INameResolver, with an
 * identity key, a required name and the audit columns. Links from pages to fields are configured
 * from the PageField side.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class PageConfiguration : EntityTypeConfiguration<Page>
	{	
		public PageConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_Pages"), resolver.ResolveSchema("dbo", "CIM_Pages"));
			HasKey(x => x.Id);


			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_Pages"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			// The name column is capped at 128 characters, narrower than the 255 used for the
			// other name columns in these mappings.
			Property(x => x.Name)
				.HasColumnName(resolver.ResolveColumnName("Name", "CIM_Pages"))
				.IsRequired()
				.HasMaxLength(128);
			
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Pages"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Pages"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Pages"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Pages"))
				.IsOptional();
			

		}
	}
}
