/*
 * Sets up Entity Framework code-first migrations for LicenseContext with automatic migrations
 * turned off, and seeds the two license type rows after migrations run.
 */
using System.Data.Entity.Migrations;

using Priletor.Online.Common.Utils;
using Priletor.Online.License.Data.Entities;
using LicenseTypeKind = Priletor.Online.Common.Enums.LicenseType;

namespace Priletor.Online.License.Data.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<LicenseContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(LicenseContext context)
        {
            // AddOrUpdate matches on Id, so running Seed again updates rows 1 and 2 in place
            // rather than inserting duplicates; CountValue starts at 0.
            context.LicenseTypes.AddOrUpdate(x => x.Id, new LicenseType { Id = 1, Name = LicenseTypeKind.WebDashboard.GetTitle(), Description = LicenseTypeKind.WebDashboard.GetTitle2(), CountValue = 0 } );
            context.LicenseTypes.AddOrUpdate(x => x.Id, new LicenseType { Id = 2, Name = LicenseTypeKind.CollectionApp.GetTitle(), Description = LicenseTypeKind.CollectionApp.GetTitle2(), CountValue = 0 } );

            context.SaveChanges();
        }
    }
}
