/*
 * Maps ResultEntryTplExt onto CIM_ResultEntryTplExt with a string key and two required flags, and
 * declares no relationships or audit columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;
using Priletor.Online.Common;
using Priletor.Online.Models;
using Priletor.Online.Models.Common;

namespace Priletor.Online.DataAccess.Entities
{
    public class ResultEntryTplExtConfiguration : EntityTypeConfiguration<ResultEntryTplExt>
    {
        public ResultEntryTplExtConfiguration(INameResolver resolver)
        {
            ToTable(resolver.ResolveTableName("CIM_ResultEntryTplExt"), resolver.ResolveSchema("dbo", "CIM_ResultEntryTplExt"));
            HasKey(x => x.TemplateKey);

            // TemplateKey is the primary key with no database generation, so the caller must set a
            // value of at most 50 characters before insert; reusing an existing key violates the
            // primary key.
            Property(x => x.TemplateKey).HasColumnName(resolver.ResolveColumnName("TemplateKey", "CIM_ResultEntryTplExt")).IsRequired().HasMaxLength(50).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            Property(x => x.AddAnalysesForSamples).HasColumnName(resolver.ResolveColumnName("AddAnalysesForSamples", "CIM_ResultEntryTplExt")).IsRequired();
            Property(x => x.IsDefault).HasColumnName(resolver.ResolveColumnName("IsDefault", "CIM_ResultEntryTplExt")).IsRequired();
        }
    }
}
