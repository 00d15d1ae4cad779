/*
 * Maps MixtureTemplate onto CIM_MixtureTemplates for Entity Framework 6, with names routed through
 * the injected INameResolver. It defines an identity key, a required name capped at 255
 * characters, a required amount with its required unit, and the shared audit columns. Each
 * template is linked to exactly one Unit.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class MixtureTemplateConfiguration : EntityTypeConfiguration<MixtureTemplate>
	{	
		public MixtureTemplateConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_MixtureTemplates"), resolver.ResolveSchema("dbo", "CIM_MixtureTemplates"));
			HasKey(x => x.Id);


			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_MixtureTemplates"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			// Together with IsRequired, this makes the column NOT NULL and sized to at most 255
			// characters.
			Property(x => x.Name)
				.HasColumnName(resolver.ResolveColumnName("Name", "CIM_MixtureTemplates"))
				.IsRequired()
				.HasMaxLength(255);
			
			Property(x => x.Amount)
				.HasColumnName(resolver.ResolveColumnName("Amount", "CIM_MixtureTemplates"))
				.IsRequired();
			
			// UnitId is the foreign key for the Unit link below, and because cascade is off, a
			// Unit still used by a template cannot be deleted.
			Property(x => x.UnitId)
				.HasColumnName(resolver.ResolveColumnName("UnitId", "CIM_MixtureTemplates"))
				.IsRequired();
			
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_MixtureTemplates"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_MixtureTemplates"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_MixtureTemplates"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_MixtureTemplates"))
				.IsOptional();
			
			// Foreign keys
			
			HasRequired(a => a.Unit)
			    .WithMany(b => b.MixtureTemplates)
				.HasForeignKey(c => c.UnitId)
				.WillCascadeOnDelete(false);
			

		}
	}
}
