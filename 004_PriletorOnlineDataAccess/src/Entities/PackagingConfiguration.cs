/*
 * Maps Packaging onto CIM_Packaging for Entity Framework 6, resolving table, schema and column
 * names through the injected INameResolver. It sets an identity key, a required name of up to 255
 * characters and the audit columns, and declares no relationships.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class PackagingConfiguration : EntityTypeConfiguration<Packaging>
	{	
		public PackagingConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_Packaging"), resolver.ResolveSchema("dbo", "CIM_Packaging"));
			HasKey(x => x.Id);


			// Identity means the database fills Id on insert, and EF reads the generated value
			// back into the entity after saving.
			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_Packaging"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			Property(x => x.Name)
				.HasColumnName(resolver.ResolveColumnName("Name", "CIM_Packaging"))
				.IsRequired()
				.HasMaxLength(255);
			
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Packaging"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Packaging"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Packaging"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Packaging"))
				.IsOptional();
			

		}
	}
}
