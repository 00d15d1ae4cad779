/*
 * Maps MixtureComponent onto CIM_MixtureComponents for Entity Framework 6, resolving each name
 * through the injected INameResolver with the logical table name as context. The constructor sets
 * an identity key, a required amount and unit, and nullable audit fields. It also adds three
 * required, non-cascading foreign keys: InventoryMixtureId, InventoryComponentId and UnitId.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class MixtureComponentConfiguration : EntityTypeConfiguration<MixtureComponent>
	{	
		public MixtureComponentConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_MixtureComponents"), resolver.ResolveSchema("dbo", "CIM_MixtureComponents"));
			HasKey(x => x.Id);


			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_MixtureComponents"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			// InventoryMixtureId and InventoryComponentId are separate required columns, each
			// bound below to its own relationship, so a component row needs both to point at
			// existing rows before the insert is accepted.
			Property(x => x.InventoryMixtureId)
				.HasColumnName(resolver.ResolveColumnName("InventoryMixtureId", "CIM_MixtureComponents"))
				.IsRequired();
			
			Property(x => x.InventoryComponentId)
				.HasColumnName(resolver.ResolveColumnName("InventoryComponentId", "CIM_MixtureComponents"))
				.IsRequired();
			
			Property(x => x.Amount)
				.HasColumnName(resolver.ResolveColumnName("Amount", "CIM_MixtureComponents"))
				.IsRequired();
			
			Property(x => x.UnitId)
				.HasColumnName(resolver.ResolveColumnName("UnitId", "CIM_MixtureComponents"))
				.IsRequired();
			
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_MixtureComponents"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_MixtureComponents"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_MixtureComponents"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_MixtureComponents"))
				.IsOptional();
			
			// Foreign keys
			
			HasRequired(a => a.InventoryComponent)
			    .WithMany(b => b.InventoryComponent)
				.HasForeignKey(c => c.InventoryComponentId)
				.WillCascadeOnDelete(false);
			
			// Because cascade is off, deleting the referenced mixture fails while any of its
			// component rows remain, so those rows must be removed first.
			HasRequired(a => a.InventoryMixture)
			    .WithMany(b => b.InventoryMixture)
				.HasForeignKey(c => c.InventoryMixtureId)
				.WillCascadeOnDelete(false);
			
			// Unit is required as well, so UnitId must match an existing row.
			HasRequired(a => a.Unit)
			    .WithMany(b => b.MixtureComponents)
				.HasForeignKey(c => c.UnitId)
				.WillCascadeOnDelete(false);
			

		}
	}
}
