/*
 * Maps NotificationType onto CIM_NotificationTypes for Entity Framework 6, with all names resolved
 * through the injected INameResolver. It declares only an identity key, a required name of at most
 * 255 characters and the shared audit columns. The link from Notification to this type is
 * configured in NotificationConfiguration, not here.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class NotificationTypeConfiguration : EntityTypeConfiguration<NotificationType>
	{	
		public NotificationTypeConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_NotificationTypes"), resolver.ResolveSchema("dbo", "CIM_NotificationTypes"));
			HasKey(x => x.Id);


			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_NotificationTypes"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			Property(x => x.Name)
				.HasColumnName(resolver.ResolveColumnName("Name", "CIM_NotificationTypes"))
				.IsRequired()
				.HasMaxLength(255);
			
			// CreatedOn is required while the other three audit columns may be null.
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_NotificationTypes"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_NotificationTypes"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_NotificationTypes"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_NotificationTypes"))
				.IsOptional();
			

		}
	}
}
