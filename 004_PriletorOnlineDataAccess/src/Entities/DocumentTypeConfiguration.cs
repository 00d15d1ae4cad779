/*
 * Maps the DocumentType entity onto its table through the resolver: a database-generated Id, a
 * required name of up to 50 characters, and audit columns. Only CreatedOn is required among the
 * audit fields, so a row may record no creator and carries no update stamp until one is set.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class DocumentTypeConfiguration : EntityTypeConfiguration<DocumentType>
    {
        public DocumentTypeConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_DocumentTypes"), resolver.ResolveSchema("dbo", "CIM_DocumentTypes"));

            // PK
            HasKey(x => x.Id);

            // primary key allocation
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_DocumentTypes")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // Name must not be null and is limited to 50 characters.
            Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_DocumentTypes")).IsRequired().HasMaxLength(50);
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_DocumentTypes")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_DocumentTypes")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_DocumentTypes")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_DocumentTypes")).IsOptional();
        }

    }

}
