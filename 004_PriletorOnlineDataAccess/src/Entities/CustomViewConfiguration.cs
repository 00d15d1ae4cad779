/*
 * Maps the CustomView entity onto its table for Entity Framework, with every physical name
 * obtained from the resolver. Each row has a database-generated Id and belongs to a user by
 * UserId. It carries a name, a type id, a last-search flag, a data payload and audit columns. No
 * relationships are configured here.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class CustomViewConfiguration : EntityTypeConfiguration<CustomView>
    {
        public CustomViewConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_CustomViews"), resolver.ResolveSchema("dbo", "CIM_CustomViews"));

            // PK
            HasKey(x => x.Id);

            // primary key allocation
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_CustomViews")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            Property(x => x.UserId).HasColumnName(resolver.ResolveColumnName("UserId", "CIM_CustomViews")).IsRequired();
            Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_CustomViews")).IsRequired().HasMaxLength(255);
            // Data has no length cap (nvarchar(max) on SQL Server), so a payload of any size is
            // stored, unlike Name, which is capped at 255.
            Property(x => x.Data).HasColumnName(resolver.ResolveColumnName("Data", "CIM_CustomViews")).IsRequired().IsMaxLength(); ;
            Property(x => x.CustomViewTypeId).HasColumnName(resolver.ResolveColumnName("CustomViewTypeId", "CIM_CustomViews")).IsRequired();
            Property(x => x.IsLastSearch).HasColumnName(resolver.ResolveColumnName("IsLastSearch", "CIM_CustomViews")).IsRequired();
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_CustomViews")).IsRequired();
            // CreatedBy is optional here, so a view can be saved without a creator. Among the
            // audit columns only CreatedOn is required.
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_CustomViews")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_CustomViews")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_CustomViews")).IsOptional();
        }

    }
}
