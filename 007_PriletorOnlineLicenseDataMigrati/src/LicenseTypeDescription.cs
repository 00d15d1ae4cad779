/*
 * Adds an optional Description string column of up to 4000 characters to LicenseTypes; Down drops
 * it again, losing any stored descriptions.
 */
using System;
using System.Data.Entity.Migrations;

namespace Priletor.Online.License.Data.Migrations
{
    public partial class LicenseTypeDescription : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.LicenseTypes", "Description", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.LicenseTypes", "Description");
        }
    }
}
