/*
 * Maps AggrACode to CIM_AggrACode for Entity Framework; every table, schema and column name goes
 * through the given resolver rather than being used as written.
 */
using System.Data.Entity.ModelConfiguration;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Maps the distinct analysis codes that the analysis service job keeps in CIM_AggrACode.
    /// </summary>
    public class AggrACodeConfiguration : EntityTypeConfiguration<AggrACode>
    {
        public AggrACodeConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_AggrACode"), resolver.ResolveSchema("dbo", "CIM_AggrACode"));

            HasKey(x => x.Id);

            // Id is an identity column, so a new entity keeps Id at 0 until SaveChanges inserts it
            // and reads the generated value back.
            Property(x => x.Id).HasColumnName(resolver.ResolveColumnName("Id", "CIM_AggrACode")).IsRequired().HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity);
            // ACode must be set and may hold at most 24 characters.
            Property(x => x.ACode).HasColumnName(resolver.ResolveColumnName("ACode", "CIM_AggrACode")).IsRequired().HasMaxLength(24);
        }
    }
}
