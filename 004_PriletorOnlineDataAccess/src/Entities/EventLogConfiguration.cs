/*
 * Maps the EventLog entity onto its table through the resolver, giving each entry a
 * database-generated Id. An entry must have an event type id, an event level id and a timestamp.
 * Its name, version and description may be null.
 */
using System;
using System.Data.Entity.ModelConfiguration;
namespace Priletor.Online.DataAccess.Entities
{
    public class EventLogConfiguration : EntityTypeConfiguration<EventLog>
    {
        public EventLogConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_EventLogs"), resolver.ResolveSchema("dbo", "CIM_EventLogs"));

            // PK
            HasKey(x => x.Id);

            // primary key allocation
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_EventLogs")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            Property(x => x.EventTypeId).HasColumnName(resolver.ResolveColumnName("EventTypeId", "CIM_EventLogs")).IsRequired();
            Property(x => x.EventLevelId).HasColumnName(resolver.ResolveColumnName("EventLevelId", "CIM_EventLogs")).IsRequired();
            Property(x => x.Name).HasColumnName(resolver.ResolveColumnName("Name", "CIM_EventLogs")).IsOptional().HasMaxLength(250);
            Property(x => x.Version).HasColumnName(resolver.ResolveColumnName("Version", "CIM_EventLogs")).IsOptional().HasMaxLength(50);
            // The timestamp is required, so every entry must be given one before it is saved.
            Property(x => x.UtcDate).HasColumnName(resolver.ResolveColumnName("UtcDate", "CIM_EventLogs")).IsRequired();
            // Description has no length cap, unlike Name (250) and Version (50), so long text is
            // kept whole.
            Property(x => x.Description).HasColumnName(resolver.ResolveColumnName("Description", "CIM_EventLogs")).IsOptional().IsMaxLength();
        }

    }

}
