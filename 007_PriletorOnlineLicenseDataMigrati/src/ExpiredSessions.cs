/*
 * Creates the ExpiredSessions table with an identity key and adds a required Hsec long column to
 * Sessions; Down removes both in reverse order.
 */
using System;
using System.Data.Entity.Migrations;

namespace Priletor.Online.License.Data.Migrations
{
    public partial class ExpiredSessions : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.ExpiredSessions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DataShift = c.Int(nullable: false),
                        Created = c.Long(nullable: false),
                        Message = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Id);
            
            // Hsec is required, so rows already in Sessions need a value when the column is added.
            AddColumn("dbo.Sessions", "Hsec", c => c.Long(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Sessions", "Hsec");
            DropTable("dbo.ExpiredSessions");
        }
    }
}
