/*
 * Maps the wide Sample entity onto an upper-case legacy table for Entity Framework, resolving
 * every table, schema and column name through INameResolver. Most column names are the property
 * name upper-cased, so renaming a property silently renames its column. A few columns instead use
 * literal names or the unchanged property name, and they are noted where they occur. Sampno is a
 * seven-character natural key that the application must supply. Required flags, length caps and
 * decimal precision here drive both the generated schema and Entity Framework's save-time
 * validation.
 */
using System;
using System.Data.Entity.ModelConfiguration;
using System.Data.SqlTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.DataAccess.Entities
{
    public class SampleConfiguration : EntityTypeConfiguration<Sample>
    {
        public SampleConfiguration(INameResolver resolver)
        {
            // nameof(Sample) is "Sample", so tableName becomes "SAMPLE"; it is a local rather than
            // a const because ToUpperInvariant runs at run time.
            string tableName = nameof(Sample).ToUpperInvariant();

            ToTable(resolver.ResolveTableName(tableName), resolver.ResolveSchema("dbo", tableName));

            // The key is the Sampno string, not an identity column, so two new samples with the
            // same number collide on the primary key when saved.
            HasKey(x => x.Sampno);
            // DatabaseGeneratedOption.None means Entity Framework sends the caller's Sampno on
            // insert; an unset or empty value is not filled in by the database. The
            // seven-character cap is enforced by validation on save.
            Property(x => x.Sampno)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Sampno).ToUpperInvariant(), tableName))
                .IsRequired()
                .HasMaxLength(7)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);

            // The column name is derived the same way for the standard columns: "Owner"
            // upper-cases to "OWNER" before the resolver sees it.
            Property(x => x.Owner)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Owner).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            // Sstatus is a required status of at most one character, so a null or a two-character
            // value fails validation on save.
            Property(x => x.Sstatus)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Sstatus).ToUpperInvariant(), tableName))
                .IsRequired()
                .HasMaxLength(1);

            Property(x => x.Loccode)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Loccode).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Locdescr)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Locdescr).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(60);

            Property(x => x.Logbatch)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Logbatch).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Loguser)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Loguser).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(12);

            // Date-like columns such as Subdate carry no length or precision facet and are simply
            // nullable.
            Property(x => x.Subdate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Subdate).ToUpperInvariant(), tableName))
                .IsOptional();

            Property(x => x.Sampcol)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Sampcol).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Coldate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Coldate).ToUpperInvariant(), tableName))
                .IsOptional();

            Property(x => x.Rduedate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Rduedate).ToUpperInvariant(), tableName))
                .IsOptional();

            Property(x => x.Duedate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Duedate).ToUpperInvariant(), tableName))
                .IsOptional();

            // Doval, Repcopies, Dcopy, Doinv, Billrate, Invno and Dospec are marked required with
            // no length cap, so their columns are created NOT NULL.
            Property(x => x.Doval)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Doval).ToUpperInvariant(), tableName))
                .IsRequired();

            // User columns (Loguser, Valuser, Moduser) are capped at 12 characters, shorter than
            // the 24 used for most code columns.
            Property(x => x.Valuser)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Valuser).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(12);

            Property(x => x.Valdate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Valdate).ToUpperInvariant(), tableName))
                .IsOptional();

            Property(x => x.Repname)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repname).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Repcopies)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repcopies).ToUpperInvariant(), tableName))
                .IsRequired();
            Property(x => x.Dcopy)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Dcopy).ToUpperInvariant(), tableName))
                .IsRequired();

            Property(x => x.Repdate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repdate).ToUpperInvariant(), tableName))
                .IsOptional();

            // The report address is stored as five separate 40-character lines, Repadd1 to
            // Repadd5, each independently nullable. The invoice address below repeats the same
            // layout.
            Property(x => x.Repadd1)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repadd1).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Repadd2)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repadd2).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Repadd3)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repadd3).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Repadd4)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repadd4).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Repadd5)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Repadd5).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Doinv)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Doinv).ToUpperInvariant(), tableName))
                .IsRequired();

            Property(x => x.Invname)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invname).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Billrate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Billrate).ToUpperInvariant(), tableName))
                .IsRequired();

            Property(x => x.Pricelist)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Pricelist).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Invdate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invdate).ToUpperInvariant(), tableName))
                .IsOptional();

            Property(x => x.Invno)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invno).ToUpperInvariant(), tableName))
                .IsRequired();

            // Invoice address lines mirror the report address lines: five nullable 40-character
            // columns.
            Property(x => x.Invadd1)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invadd1).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Invadd2)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invadd2).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Invadd3)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invadd3).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Invadd4)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invadd4).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Invadd5)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Invadd5).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(40);

            Property(x => x.Ponumber)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Ponumber).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Project)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Project).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Dospec)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Dospec).ToUpperInvariant(), tableName))
                .IsRequired();

            Property(x => x.Comtmask)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Comtmask).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            Property(x => x.Expdate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Expdate).ToUpperInvariant(), tableName))
                .IsOptional();

            Property(x => x.Moddate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Moddate).ToUpperInvariant(), tableName))
                .IsOptional();

            Property(x => x.Moduser)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Moduser).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(12);

            // The column is named with the literal "hSec" rather than an upper-cased nameof, so
            // its casing differs from the neighbouring columns; upper-casing would have produced
            // "HSEC".
            Property(x => x.HSec)
                .HasColumnName(resolver.ResolveColumnName("hSec", tableName))
                .IsRequired();

            // IsFixedLength with length 1 maps Ash to a single-character fixed-width column
            // instead of a variable-length one.
            Property(x => x.Ash)
                .HasColumnName(resolver.ResolveColumnName("ash", tableName))
                .IsOptional()
                .IsFixedLength()
                .HasMaxLength(1);

            // The underscore in "CURRENT_STATE" cannot come from the property name, which would
            // upper-case to "CURRENTSTATE", so the literal is needed. The 50-character cap matches
            // CurrentState in the sample log mapping.
            Property(x => x.CurrentState)
                .HasColumnName(resolver.ResolveColumnName("CURRENT_STATE", tableName))
                .IsOptional()
                .HasMaxLength(50);

            Property(x => x.Sreadowner)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Sreadowner).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(24);

            // Precision 10 with scale 7 leaves three digits before the point, so values range up
            // to plus or minus 999.9999999, enough for latitudes and longitudes at seven decimal
            // places. Extra decimal places are lost when the value is stored.
            Property(x => x.Latitudereal)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Latitudereal).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasPrecision(10, 7);

            Property(x => x.Longitudereal)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Longitudereal).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasPrecision(10, 7);

            // The expected coordinates use the same 10,7 precision as the real ones, so the two
            // pairs can be compared digit for digit.
            Property(x => x.Latitudeexpected)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Latitudeexpected).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasPrecision(10, 7);

            Property(x => x.Longitudeexpected)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Longitudeexpected).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasPrecision(10, 7);

            Property(x => x.Colduedate)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Colduedate).ToUpperInvariant(), tableName))
                .IsOptional();

            // Address and Addressreal both allow 255 characters, unlike the 40-character report
            // and invoice address lines.
            Property(x => x.Address)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Address).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(255);
            Property(x => x.Addressreal)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.Addressreal).ToUpperInvariant(), tableName))
                .IsOptional()
                .HasMaxLength(255);

            // nameof is used here without ToUpperInvariant, so the resolver receives "IsReviewed"
            // in mixed case, unlike the upper-cased columns above.
            Property(x => x.IsReviewed)
                .HasColumnName(resolver.ResolveColumnName(nameof(Sample.IsReviewed), tableName))
                .IsRequired();
        }
    }
}
