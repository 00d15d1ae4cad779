/*
 * Adds a nullable UserAgent string column to Sessions and changes LicenseTypes.Count from a
 * required int to a string of up to 4000 characters.
 */
using System;
using System.Data.Entity.Migrations;

namespace Priletor.Online.License.Data.Migrations
{
    public partial class EncryptLicenseCountAddUserAgent : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Sessions", "UserAgent", c => c.String(maxLength: 4000));
            AlterColumn("dbo.LicenseTypes", "Count", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            // Down turns Count back into a required int, so every stored value must convert to a
            // number.
            AlterColumn("dbo.LicenseTypes", "Count", c => c.Int(nullable: false));
            DropColumn("dbo.Sessions", "UserAgent");
        }
    }
}
