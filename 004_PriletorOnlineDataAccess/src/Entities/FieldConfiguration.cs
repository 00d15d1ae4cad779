/*
 * Maps the Field entity onto its table through the resolver. Each row describes one column of a
 * database table by its table name, column name, data type, length and nullability. It also holds
 * a field name, an optional friendly name, a display mode and a user-field flag. Id is
 * database-generated, and among the audit columns that follow only CreatedOn is required.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class FieldConfiguration : EntityTypeConfiguration<Field>
    {
        public FieldConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_Fields"), resolver.ResolveSchema("dbo", "CIM_Fields"));

            // PK
            HasKey(x => x.Id);

            // primary key allocation
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_Fields")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // A limit of 128 characters matches the length of a SQL Server identifier, so any
            // table or column name fits in TableName and ColumnName.
            Property(x => x.TableName).HasColumnName(resolver.ResolveColumnName("TableName", "CIM_Fields")).IsRequired().HasMaxLength(128);
            Property(x => x.ColumnId).HasColumnName(resolver.ResolveColumnName("ColumnId", "CIM_Fields")).IsOptional();
            Property(x => x.ColumnName).HasColumnName(resolver.ResolveColumnName("ColumnName", "CIM_Fields")).IsRequired().HasMaxLength(128);
            Property(x => x.FieldName).HasColumnName(resolver.ResolveColumnName("FieldName", "CIM_Fields")).IsRequired().HasMaxLength(50);
            Property(x => x.DataType).HasColumnName(resolver.ResolveColumnName("DataType", "CIM_Fields")).IsRequired().HasMaxLength(20);
            // DataLength and IsNullable are optional, so IsNullable can be true, false, or null
            // when nothing is recorded.
            Property(x => x.DataLength).HasColumnName(resolver.ResolveColumnName("DataLength", "CIM_Fields")).IsOptional();
            Property(x => x.IsNullable).HasColumnName(resolver.ResolveColumnName("IsNullable", "CIM_Fields")).IsOptional();
            // DataType and DisplayMode are both required strings of at most 20 characters.
            Property(x => x.DisplayMode).HasColumnName(resolver.ResolveColumnName("DisplayMode", "CIM_Fields")).IsRequired().HasMaxLength(20);
            Property(x => x.IsUserField).HasColumnName(resolver.ResolveColumnName("IsUserField", "CIM_Fields")).IsRequired();
            Property(x => x.FriendlyFieldName).HasColumnName(resolver.ResolveColumnName("FriendlyFieldName", "CIM_Fields")).IsOptional().HasMaxLength(255);
            Property(x => x.CreatedOn).HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Fields")).IsRequired();
            Property(x => x.CreatedBy).HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Fields")).IsOptional();
            Property(x => x.UpdatedOn).HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Fields")).IsOptional();
            Property(x => x.UpdatedBy).HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Fields")).IsOptional();
        }

    }

}
