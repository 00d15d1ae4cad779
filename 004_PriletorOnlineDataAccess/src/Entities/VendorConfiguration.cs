/*
 * Maps the Vendor entity onto the CIM_Vendors table, sending every name through the INameResolver.
 * Apart from the generated Id and the audit columns, all of its columns are required strings. Each
 * has its own length limit, and save-time validation checks these before any SQL is sent. No
 * relationships are configured here; the links from vendor products to vendors are set up in
 * VendorProductConfiguration.
 */
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Data.Entity.ModelConfiguration.Configuration.Types;
using System.Data.Entity.ModelConfiguration.Configuration.Properties.Primitive;
using System.Data.Entity.Spatial;

namespace Priletor.Online.DataAccess.Entities
{
	public class VendorConfiguration : EntityTypeConfiguration<Vendor>
	{
		public VendorConfiguration(INameResolver resolver)
		{
			ToTable(resolver.ResolveTableName(@"CIM_Vendors"), resolver.ResolveSchema(@"dbo", @"CIM_Vendors"));
			HasKey(x => x.Id);

			// Primary Key
			Property(x => x.Id)
				.HasColumnName(resolver.ResolveColumnName(@"Id", @"CIM_Vendors"))
				.IsRequired()
				.HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);

			// Properties
			Property(x => x.Name)
				.HasColumnName(resolver.ResolveColumnName(@"Name", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(255);
			// Country is capped at 25 characters, so a 26-character value fails validation on
			// save, and null is never accepted.
			Property(x => x.Country)
				.HasColumnName(resolver.ResolveColumnName(@"Country", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(25);
			Property(x => x.City)
				.HasColumnName(resolver.ResolveColumnName(@"City", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(50);
			// State is required, so a vendor with no state must store some non-null value rather
			// than null.
			Property(x => x.State)
				.HasColumnName(resolver.ResolveColumnName(@"State", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(20);
			// Zip allows up to 15 characters and Phone up to 20, both as required strings.
			Property(x => x.Zip)
				.HasColumnName(resolver.ResolveColumnName(@"Zip", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(15);
			Property(x => x.Address)
				.HasColumnName(resolver.ResolveColumnName(@"Address", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(255);
			Property(x => x.Phone)
				.HasColumnName(resolver.ResolveColumnName(@"Phone", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(20);
			Property(x => x.Email)
				.HasColumnName(resolver.ResolveColumnName(@"Email", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(255);
			// LogoLink is required and capped at 255, the same limit as Name, Address and Email.
			Property(x => x.LogoLink)
				.HasColumnName(resolver.ResolveColumnName(@"LogoLink", @"CIM_Vendors"))
				.IsRequired()
				.HasMaxLength(255);
			// Among the audit columns, only CreatedOn is NOT NULL.
			Property(x => x.CreatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedOn", @"CIM_Vendors"))
				.IsRequired();
			Property(x => x.CreatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"CreatedBy", @"CIM_Vendors"))
				.IsOptional();
			Property(x => x.UpdatedOn)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedOn", @"CIM_Vendors"))
				.IsOptional();
			Property(x => x.UpdatedBy)
				.HasColumnName(resolver.ResolveColumnName(@"UpdatedBy", @"CIM_Vendors"))
				.IsOptional();
		}
	}
}
