/*
 * Defines a schema migration that builds the monitoring schema for aggregation jobs and can also
 * remove it. Up creates three tables: a job catalogue, a status lookup, and per-database
 * monitoring rows that reference both. Down reverses Up, removing the links before the tables they
 * join.
 */
namespace Priletor.Online.Data.Service.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialCreate : DbMigration
    {
        /// <summary>
        /// Runs when migrating forward and creates all three tables with their keys and indexes.
        /// </summary>
        public override void Up()
        {
            // The unique index on InternalName means two jobs cannot share a name, so inserting a
            // duplicate fails.
            CreateTable(
                "dbo.AggregationJobs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InternalName = c.String(nullable: false, maxLength: 255),
                        Spec = c.String(maxLength: 255),
                        Description = c.String(maxLength: 1000),
                        CrontabFrequencyInSeconds = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.InternalName, unique: true);
            
            // The composite key allows one row per job and database pair; for example, job 3
            // monitored on two databases gives two rows. Cascade delete removes these rows when
            // their job or status row is deleted.
            CreateTable(
                "dbo.MonitoringData",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DatabaseName = c.String(nullable: false, maxLength: 255),
                        RunDate = c.DateTime(),
                        RanForSeconds = c.Int(nullable: false),
                        DateOfLatestRecord = c.DateTime(nullable: false),
                        DateOfLastRanDate = c.DateTime(),
                        RecordCount = c.Int(),
                        LastRanSuccesull = c.Int(nullable: false),
                        DetailedMessage = c.String(maxLength: 3500),
                        AggregationJobId = c.Int(nullable: false),
                        JobStatusId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.AggregationJobId, t.DatabaseName })
                .ForeignKey("dbo.AggregationJobs", t => t.AggregationJobId, cascadeDelete: true)
                .ForeignKey("dbo.JobStatuses", t => t.JobStatusId, cascadeDelete: true)
                .Index(t => t.AggregationJobId)
                .Index(t => t.JobStatusId);
            
            // Status names are unique, like job names.
            CreateTable(
                "dbo.JobStatuses",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 255),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Name, unique: true);
            
        }
        
        public override void Down()
        {
            // Foreign keys are dropped first, since a referenced table cannot be dropped while a
            // key still points at it.
            DropForeignKey("dbo.MonitoringData", "JobStatusId", "dbo.JobStatuses");
            DropForeignKey("dbo.MonitoringData", "AggregationJobId", "dbo.AggregationJobs");
            DropIndex("dbo.JobStatuses", new[] { "Name" });
            DropIndex("dbo.MonitoringData", new[] { "JobStatusId" });
            DropIndex("dbo.MonitoringData", new[] { "AggregationJobId" });
            DropIndex("dbo.AggregationJobs", new[] { "InternalName" });
            // Tables are dropped last, once no key or index on them remains.
            DropTable("dbo.JobStatuses");
            DropTable("dbo.MonitoringData");
            DropTable("dbo.AggregationJobs");
        }
    }
}
