/*
 * Maps MixTemplComp onto the CIM_MixTemplComps table for Entity Framework 6, sending every table,
 * schema and column name through the injected INameResolver instead of using it literally. All
 * mapping happens in the constructor. It sets the key, marks each column required or nullable, and
 * links each row to one MixtureTemplate, one Product and one Unit.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class MixTemplCompConfiguration : EntityTypeConfiguration<MixTemplComp>
	{	
		public MixTemplCompConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_MixTemplComps"), resolver.ResolveSchema("dbo", "CIM_MixTemplComps"));
			// With the identity option below, the database assigns Id on insert, so a value set on
			// a new entity is not the one stored.
			HasKey(x => x.Id);


			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_MixTemplComps"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			Property(x => x.MixtureTemplateId)
				.HasColumnName(resolver.ResolveColumnName("MixtureTemplateId", "CIM_MixTemplComps"))
				.IsRequired();
			
			Property(x => x.Amount)
				.HasColumnName(resolver.ResolveColumnName("Amount", "CIM_MixTemplComps"))
				.IsRequired();
			
			Property(x => x.UnitId)
				.HasColumnName(resolver.ResolveColumnName("UnitId", "CIM_MixTemplComps"))
				.IsRequired();
			
			Property(x => x.ProductId)
				.HasColumnName(resolver.ResolveColumnName("ProductId", "CIM_MixTemplComps"))
				.IsRequired();
			
			// Of the audit columns, only CreatedOn is NOT NULL, so a new row must carry it while
			// the other three may stay empty.
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_MixTemplComps"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_MixTemplComps"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_MixTemplComps"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_MixTemplComps"))
				.IsOptional();
			
			// Foreign keys
			
			HasRequired(a => a.MixtureTemplate)
			    .WithMany(b => b.MixTemplComps)
				.HasForeignKey(c => c.MixtureTemplateId)
				.WillCascadeOnDelete(false);
			
			// Cascade is off on every link, so deleting a Product that still has component rows is
			// refused by the foreign key instead of removing them.
			HasRequired(a => a.Product)
			    .WithMany(b => b.MixTemplComps)
				.HasForeignKey(c => c.ProductId)
				.WillCascadeOnDelete(false);
			
			HasRequired(a => a.Unit)
			    .WithMany(b => b.MixTemplComps)
				.HasForeignKey(c => c.UnitId)
				.WillCascadeOnDelete(false);
			

		}
	}
}
