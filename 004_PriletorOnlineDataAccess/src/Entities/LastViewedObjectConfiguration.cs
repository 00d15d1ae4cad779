/*
 * Maps LastViewedObject to CIM_LastViewedObjects through INameResolver using scalar columns only.
 * No relationships are configured, so ObjectId, ObjectStringId and UserId are plain values with no
 * navigation properties or foreign keys set up here.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    public class LastViewedObjectConfiguration : EntityTypeConfiguration<LastViewedObject>
    {
        public LastViewedObjectConfiguration(INameResolver resolver)
        {
            this.ToTable(resolver.ResolveTableName("CIM_LastViewedObjects"), resolver.ResolveSchema("dbo", "CIM_LastViewedObjects"));
            // Primary Key
            this.HasKey(x => x.Id);

            // Properties
            this.Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_LastViewedObjects")).IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // ObjectId and ObjectStringId are both nullable, so a row may identify its object by
            // either one; ObjectType is required next to them and limited to 255 characters.
            this.Property(x => x.ObjectId).HasColumnName(resolver.ResolveColumnName("ObjectId", "CIM_LastViewedObjects")).IsOptional();
            this.Property(x => x.ObjectStringId).HasColumnName(resolver.ResolveColumnName("ObjectStringId", "CIM_LastViewedObjects")).IsOptional().HasMaxLength(255);
            this.Property(x => x.ObjectType).HasColumnName(resolver.ResolveColumnName("ObjectType", "CIM_LastViewedObjects")).IsRequired().HasMaxLength(255);
            this.Property(x => x.UserId).HasColumnName(resolver.ResolveColumnName("UserId", "CIM_LastViewedObjects")).IsRequired();
            this.Property(x => x.ViewedOn).HasColumnName(resolver.ResolveColumnName("ViewedOn", "CIM_LastViewedObjects")).IsRequired();
            // Sowner and Sreadowner are passed to the resolver as the upper-case logical names
            // SOWNER and SREADOWNER, so property and column names differ in case. Both columns are
            // nullable and capped at 24 characters.
            this.Property(x => x.Sowner).HasColumnName(resolver.ResolveColumnName("SOWNER", "CIM_LastViewedObjects")).IsOptional().HasMaxLength(24);
            this.Property(x => x.Sreadowner).HasColumnName(resolver.ResolveColumnName("SREADOWNER", "CIM_LastViewedObjects")).IsOptional().HasMaxLength(24);
        }
    }
}
