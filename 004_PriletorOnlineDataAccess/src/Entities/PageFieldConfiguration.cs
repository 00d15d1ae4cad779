/*
 * Maps PageField, the row joining one Page to one Field, onto CIM_PageFields for Entity Framework
 * 6, routing each name through the injected INameResolver. Besides the identity key and the two
 * foreign keys, each row carries six required settings columns and the shared audit columns. Both
 * relationships are required and non-cascading, so a Page or Field cannot be deleted while rows
 * here still point at it.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class PageFieldConfiguration : EntityTypeConfiguration<PageField>
	{	
		public PageFieldConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_PageFields"), resolver.ResolveSchema("dbo", "CIM_PageFields"));
			// The key is Id alone, not PageId plus FieldId, so nothing in this mapping stops the
			// same page and field pair from appearing twice.
			HasKey(x => x.Id);


			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_PageFields"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			Property(x => x.PageId)
				.HasColumnName(resolver.ResolveColumnName("PageId", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.FieldId)
				.HasColumnName(resolver.ResolveColumnName("FieldId", "CIM_PageFields"))
				.IsRequired();
			
			// This and the next five settings columns are all NOT NULL, so every new row needs a
			// value for each of them.
			Property(x => x.IsDefault)
				.HasColumnName(resolver.ResolveColumnName("IsDefault", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.IsDefaultFilter)
				.HasColumnName(resolver.ResolveColumnName("IsDefaultFilter", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.IsReadOnly)
				.HasColumnName(resolver.ResolveColumnName("IsReadOnly", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.CanHavePickList)
				.HasColumnName(resolver.ResolveColumnName("CanHavePickList", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.CanHaveDefaultPickList)
				.HasColumnName(resolver.ResolveColumnName("CanHaveDefaultPickList", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.HideInOptions)
				.HasColumnName(resolver.ResolveColumnName("HideInOptions", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_PageFields"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_PageFields"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_PageFields"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_PageFields"))
				.IsOptional();
			
			// Foreign keys
			
			HasRequired(a => a.Field)
			    .WithMany(b => b.PageFields)
				.HasForeignKey(c => c.FieldId)
				.WillCascadeOnDelete(false);
			
			// Each PageField belongs to exactly one Page, and that Page's PageFields collection
			// lists it.
			HasRequired(a => a.Page)
			    .WithMany(b => b.PageFields)
				.HasForeignKey(c => c.PageId)
				.WillCascadeOnDelete(false);
			

		}
	}
}
