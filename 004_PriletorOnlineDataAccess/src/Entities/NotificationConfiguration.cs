/*
 * Maps Notification onto CIM_Notifications for Entity Framework 6, passing each name through the
 * injected INameResolver. Each row holds required text, a user id, an unread marker and a type id,
 * plus the shared audit columns. A foreign key that does not cascade ties each row to one
 * NotificationType.
 */
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.DataAccess;
using System.ComponentModel.DataAnnotations.Schema;

namespace  Priletor.Online.DataAccess.Entities
{
	public class NotificationConfiguration : EntityTypeConfiguration<Notification>
	{	
		public NotificationConfiguration (INameResolver resolver) : base ()
		{
		
			ToTable(resolver.ResolveTableName("CIM_Notifications"), resolver.ResolveSchema("dbo", "CIM_Notifications"));
			HasKey(x => x.Id);


			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName("Id", "CIM_Notifications"))
				.IsRequired()
				.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
			
			// IsMaxLength removes any length cap, so the text column uses the provider's unbounded
			// type, such as nvarchar(max) on SQL Server.
			Property(x => x.Text)
				.HasColumnName(resolver.ResolveColumnName("Text", "CIM_Notifications"))
				.IsRequired()
				.IsMaxLength();
			
			// UserId is mapped only as a required column, and this class configures no
			// relationship for it, so no foreign key to a user table comes from this mapping.
			Property(x => x.UserId)
				.HasColumnName(resolver.ResolveColumnName("UserId", "CIM_Notifications"))
				.IsRequired();
			
			Property(x => x.Unread)
				.HasColumnName(resolver.ResolveColumnName("Unread", "CIM_Notifications"))
				.IsRequired();
			
			Property(x => x.NotificationTypeId)
				.HasColumnName(resolver.ResolveColumnName("NotificationTypeId", "CIM_Notifications"))
				.IsRequired();
			
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName("CreatedOn", "CIM_Notifications"))
				.IsRequired();
			
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName("CreatedBy", "CIM_Notifications"))
				.IsOptional();
			
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName("UpdatedOn", "CIM_Notifications"))
				.IsOptional();
			
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName("UpdatedBy", "CIM_Notifications"))
				.IsOptional();
			
			// Foreign keys
			
			HasRequired(a => a.NotificationType)
			    .WithMany(b => b.Notifications)
				.HasForeignKey(c => c.NotificationTypeId)
				.WillCascadeOnDelete(false);
			

		}
	}
}
