/*
 * Maps the UserInterfaceItem entity onto the CIM_UserInterfaceItems table for Entity Framework,
 * passing every table, schema and column name through the supplied INameResolver, so the names
 * used in the database are whatever the resolver returns. The constructor does all the work: it
 * sets the table and the Id key, marks each column required or nullable, limits the two text
 * columns to 255 characters, and links each item to an optional Parent whose UserInterfaceItems
 * collection holds its children.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Data.Entity.ModelConfiguration.Configuration.Types;
using System.Data.Entity.ModelConfiguration.Configuration.Properties.Primitive;
using System.Data.Entity.Spatial;

namespace Priletor.Online.DataAccess.Entities
{
	public class UserInterfaceItemConfiguration : EntityTypeConfiguration<UserInterfaceItem>
	{
		public UserInterfaceItemConfiguration(INameResolver resolver)
		{
			// The literal dbo is handed to the resolver together with the table name, and the
			// schema used is the resolver's answer, not necessarily dbo.
			ToTable(resolver.ResolveTableName(@"CIM_UserInterfaceItems"), resolver.ResolveSchema(@"dbo", @"CIM_UserInterfaceItems"));
			HasKey(x => x.Id);

			// Primary Key
			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName(@"Id", @"CIM_UserInterfaceItems"))
				.IsRequired()
				.HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);

			// Properties
			Property(x => x.Name)
				.HasColumnName(resolver.ResolveColumnName(@"Name", @"CIM_UserInterfaceItems"))
				.IsRequired()
				.HasMaxLength(255);
			// DisplayName may be null, unlike Name, but it keeps the same 255 limit, so with
			// save-time validation on, a 256-character value fails when changes are saved.
			Property(x => x.DisplayName)
				.HasColumnName(resolver.ResolveColumnName(@"DisplayName", @"CIM_UserInterfaceItems"))
				.IsOptional()
				.HasMaxLength(255);
			// ParentId is nullable and is the foreign key of the optional Parent relationship, so
			// null means an item with no parent; cascade is off, so deleting an item that still
			// has children is refused by the database.
			Property(x => x.ParentId)
				.HasColumnName(resolver.ResolveColumnName(@"ParentId", @"CIM_UserInterfaceItems"))
				.IsOptional();
			Property(x => x.UserInterfaceItemTypeId)
				.HasColumnName(resolver.ResolveColumnName(@"UserInterfaceItemTypeId", @"CIM_UserInterfaceItems"))
				.IsRequired();
			Property(x => x.SwitchTypeId)
				.HasColumnName(resolver.ResolveColumnName(@"SwitchTypeId", @"CIM_UserInterfaceItems"))
				.IsOptional();
			// Here OrderNumber is optional, so items with no order number are allowed.
			Property(x => x.OrderNumber)
				.HasColumnName(resolver.ResolveColumnName(@"OrderNumber", @"CIM_UserInterfaceItems"))
				.IsOptional();
			// Only the creation time is NOT NULL among the audit columns; CreatedBy, UpdatedOn and
			// UpdatedBy all accept null.
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedOn", @"CIM_UserInterfaceItems"))
				.IsRequired();
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedBy", @"CIM_UserInterfaceItems"))
				.IsOptional();
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedOn", @"CIM_UserInterfaceItems"))
				.IsOptional();
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedBy", @"CIM_UserInterfaceItems"))
				.IsOptional();

			// Foreign Keys
			HasOptional(a => a.Parent)
				.WithMany(b => b.UserInterfaceItems)
				.HasForeignKey(c => c.ParentId)
				.WillCascadeOnDelete(false);
		}
	}
}
