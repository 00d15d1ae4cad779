/*
 * Builds and runs the label-printing queries for a set of sample numbers and returns one row per
 * sample or per analysis group. The SQL is assembled with QBuilder, which writes its values into
 * the DynamicParameters object it is given, so the same object must go to Dapper with
 * builder.ToString(). GetUserFieldsColumns lists the user-field columns a caller can pass into
 * GetData or GetSamplesData. Columns selected in GetData and GetSamplesData come back as Dapper
 * rows cast to dictionaries keyed by column alias. GetAnalysesData reads flat analysis rows and
 * then groups them in memory according to the requested grouping.
 */
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Models.BartenderModels;
using Priletor.Online.Models.Enums;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class BartenderQueries : IBartenderQueries
    {
        /// <summary>
        /// Only positive COLUMNID rows are read, in COLUMNID order, so callers get the columns in
        /// their defined order.
        /// </summary>
        private readonly string _sqlGetUserFieldsColumns =
            @"SELECT COLUMNNAME FROM CIM_FIELDS WHERE TABLENAME = 'SUSERFLDS' AND COLUMNID > 0 ORDER BY COLUMNID";

        public IEnumerable<string> GetUserFieldsColumns(IDbConnection connection)
        {
            return connection.Query<string>(_sqlGetUserFieldsColumns);
        }

        /// <summary>
        /// Selects a constant NLABELS of 1 plus the requested SAMPLE and SUSERFLDS columns for
        /// every sample in the list, one dictionary per returned row.
        /// </summary>
        public IEnumerable<IDictionary<string, object>> GetData(IDbConnection connection, bool isOralce, IEnumerable<string> samples, BartenderRequestModel bartenderColumns)
        {
            var par = new DynamicParameters();
            var builder = new QBuilder(par, isOralce);
            var samp = builder.AddSource("SAMPLE", "s");
            // Each row starts with NLABELS = 1, a fixed label count.
            builder.AddSelect("1 AS NLABELS");
            foreach (var column in bartenderColumns.SampleColumns)
                samp.GetField(column).Select();
            // These names are placed straight into the SQL text, not through GetField, so each
            // must pass IsSafeIdentifier first. A name that fails is skipped without error and its
            // column is missing from the result.
            foreach (var column in bartenderColumns.SampleBooleanColumns)
            {
                if (!IsSafeIdentifier(column))
                    continue;
                // A stored -1 becomes 1 and any other value, NULL included, becomes 0, so labels
                // get a 0/1 flag under the same column name.
                builder.AddSelect($"CASE WHEN s.{column} = -1 THEN 1 ELSE 0 END AS {column}");
            }
            // A left join keeps samples that have no SUSERFLDS row, and their user-field columns
            // come back null.
            var userfields = builder.AddSource(QJoin.Left, "SUSERFLDS", "uf", "s.SAMPNO = uf.SAMPNO");
            foreach (var column in bartenderColumns.UserFieldColumns)
                userfields.GetField(column).Select();

            builder.GetFilter().AddIn(samp.GetField("SAMPNO"), samples);

            // ToArray runs the query right away, before the method returns.
            return connection
                .Query(builder.ToString(), par)
                .Select(x => (IDictionary<string, object>)x)
                .ToArray();
        }

        /// <summary>
        /// Reads one row per analysis with its name, bottle code, bottle description and container
        /// id, then merges the rows per sample according to groupBy.
        /// </summary>
        public IEnumerable<BartenderAnalysisModel> GetAnalysesData(IDbConnection connection, bool isOralce, IEnumerable<string> samples, BartenderGrouping groupBy)
        {
            var par = new DynamicParameters();
            var builder = new QBuilder(par, isOralce);
            var analysis = builder.AddSource("ANALYSIS", "a");
            analysis.GetField("SAMPNO").Select();
            analysis.GetField("ACODE").Select();
            analysis.GetField("ADUEDATE").Select();
            analysis.GetField("ADEPT").Select();
            var anlList = builder.AddSource(QJoin.Left, "ANL_LIST", "al", "a.ACODE = al.ACODE");
            anlList.GetField("ANAME").Select();
            var bottleList = builder.AddSource(QJoin.Left, "BOTTLELIST", "bl", "a.ACODE = bl.ACODE");
            // With no BOTTLELIST row and an analysis code starting with '@', the code itself is
            // the bottle code. The same CASE is repeated in the next two join conditions, so a
            // change here must be made in all three places.
            builder.AddSelect("CASE WHEN bl.BOTTLECODE IS NULL AND a.ACODE LIKE '@%' THEN a.ACODE ELSE bl.BOTTLECODE END AS BOTTLECODE");
            var anlb = builder.AddSource(QJoin.Left, "ANL_LIST", "alb",
                "CASE WHEN bl.BOTTLECODE IS NULL AND a.ACODE LIKE '@%' THEN a.ACODE ELSE bl.BOTTLECODE END = alb.ACODE");
            anlb.GetField("ANAME", "BOTTLEDESC").Select();
            var cont = builder.AddSource(QJoin.Left, "CONTAINER_HEADER", "ch",
                "CASE WHEN bl.BOTTLECODE IS NULL AND a.ACODE LIKE '@%' THEN a.ACODE ELSE bl.BOTTLECODE END = ch.CONT_CODE AND a.SAMPNO = ch.OBJID");
            cont.GetField("CONT_ID").Select();
            // Dapper buffers these rows, but the GroupBy below runs lazily when the caller
            // enumerates the result.
            builder.GetFilter().AddIn(analysis.GetField("SAMPNO"), samples);
            var data = connection.Query<BartenderRawAnalysisModel>(builder.ToString(), par);

            // In each branch, codes and names are joined with single spaces after Distinct,
            // because the left joins can repeat an analysis row. For example, rows A, A, B in one
            // group give "A B". Any value taken with FirstOrDefault comes from whichever row is
            // first in the group.
            switch (groupBy)
            {
                case BartenderGrouping.PerDepartment:
                    return data.GroupBy(x => new { x.SAMPNO, x.ADEPT }).Select(x => new BartenderAnalysisModel
                    {
                        SampNo = x.Key.SAMPNO,
                        ADept = x.Key.ADEPT,
                        ADueDate = x.FirstOrDefault()?.ADUEDATE,
                        Analyses = string.Join(" ", x.Select(y => y.ACODE).Distinct()),
                        ANames = string.Join(" ", x.Select(y => y.ANAME).Distinct()),
                        BottleDesc = string.Empty,
                        BottleType = string.Empty,
                        ContainerId = string.Empty,
                    });
                case BartenderGrouping.PerAnalysis:
                    return data.GroupBy(x => new { x.SAMPNO, x.ACODE }).Select(x => new BartenderAnalysisModel
                    {
                        SampNo = x.Key.SAMPNO,
                        ADept = x.FirstOrDefault()?.ADEPT,
                        ADueDate = x.FirstOrDefault()?.ADUEDATE,
                        Analyses = x.Key.ACODE,
                        ANames = string.Join(" ", x.Select(y => y.ANAME).Distinct()),
                        BottleDesc = string.Empty,
                        BottleType = string.Empty,
                        ContainerId = string.Empty,
                    });
                // Grouping by bottle code, description and container splits one sample's analyses
                // across labels, one per container, and only this branch fills the bottle and
                // container fields.
                case BartenderGrouping.PerBottleType:
                    return data.GroupBy(x => new { x.SAMPNO, x.BOTTLECODE, x.BOTTLEDESC, x.CONT_ID }).Select(x => new BartenderAnalysisModel
                    {
                        SampNo = x.Key.SAMPNO,
                        ADept = x.FirstOrDefault()?.ADEPT,
                        ADueDate = x.FirstOrDefault()?.ADUEDATE,
                        Analyses = string.Join(" ", x.Select(y => y.ACODE).Distinct()),
                        ANames = string.Join(" ", x.Select(y => y.ANAME).Distinct()),
                        BottleDesc = x.Key.BOTTLEDESC,
                        BottleType = x.Key.BOTTLECODE,
                        ContainerId = x.Key.CONT_ID,
                    });
                // Any other grouping value gives one entry per sample.
                default:
                    return data.GroupBy(x => x.SAMPNO).Select(x => new BartenderAnalysisModel
                    {
                        SampNo = x.Key,
                        ADept = x.FirstOrDefault()?.ADEPT,
                        ADueDate = x.FirstOrDefault()?.ADUEDATE,
                        Analyses = string.Join(" ", x.Select(y => y.ACODE).Distinct()),
                        ANames = string.Join(" ", x.Select(y => y.ANAME).Distinct()),
                        BottleDesc = string.Empty,
                        BottleType = string.Empty,
                        ContainerId = string.Empty,
                    });
            }
        }

        /// <summary>
        /// Selects fixed SAMPLE columns under short aliases, the first sample comment and the named
        /// user fields for the listed samples, one dictionary per row.
        /// </summary>
        public IEnumerable<IDictionary<string, object>> GetSamplesData(IDbConnection connection, bool isOralce, IEnumerable<string> samples,
            IEnumerable<string> userFields)
        {
            var par = new DynamicParameters();
            var builder = new QBuilder(par, isOralce);
            var samp = builder.AddSource("SAMPLE", "s");
            // SQL Server calls a scalar user function only through its schema name, so dbo. is
            // added there and left off on Oracle.
            builder.AddSelect(isOralce ? "GETLOCALDATE() AS LOCDATE" : "dbo.GETLOCALDATE() AS LOCDATE");
            samp.GetField("SAMPNO", "SIDN").Select();
            samp.GetField("LOCCODE", "LCOD").Select();
            samp.GetField("LOCDESCR", "DSCR").Select();
            samp.GetField("SAMPCOL", "SCOL").Select();
            samp.GetField("COLDATE").Select();
            samp.GetField("SUBDATE").Select();
            samp.GetField("DUEDATE").Select();
            samp.GetField("PONUMBER", "PORD").Select();
            samp.GetField("PROJECT", "PROJ").Select();
            samp.GetField("REPNAME", "RFOR").Select();
            samp.GetField("LOGUSER", "LUSR").Select();
            samp.GetField("LOGBATCH", "LBAT").Select();
            samp.GetField("REPADD1", "RAD1").Select();
            samp.GetField("REPADD2", "RAD2").Select();
            samp.GetField("REPADD3", "RAD3").Select();
            samp.GetField("REPADD4", "RAD4").Select();
            samp.GetField("REPADD5", "RAD5").Select();
            samp.GetField("INVADD1", "BAD1").Select();
            samp.GetField("INVADD2", "BAD2").Select();
            samp.GetField("INVADD3", "BAD3").Select();
            samp.GetField("INVADD4", "BAD4").Select();
            samp.GetField("INVADD5", "BAD5").Select();
            var comm = builder.AddSource(QJoin.Left, "LABOBJCOMMENTS", "loc", "s.SAMPNO = loc.OBJID AND loc.OBJTYPE = 'SAMPLE' AND loc.COMMENTNUMB = 1");
            // The first sample comment is selected so labels can show the comment text.
            comm.GetField("COMMENTTEXT").Select();
            // Each user field gets the alias USR1, USR2 and so on in input order. For example,
            // ["A", "B"] selects uf.A as USR1 and uf.B as USR2, so callers match values by
            // position and not by field name.
            var userfields = builder.AddSource(QJoin.Left, "SUSERFLDS", "uf", "s.SAMPNO = uf.SAMPNO");
            int index = 0;
            foreach (var userField in userFields.ToArray())
                userfields.GetField(userField, $"USR{++index}").Select();
            builder.GetFilter().AddIn(samp.GetField("SAMPNO"), samples);

            return connection
                .Query(builder.ToString(), par)
                .Select(x => (IDictionary<string, object>)x)
                .ToArray();
        }

        /// <summary>
        /// True only for a non-empty name made of letters, digits and underscores that does not
        /// start with a digit.
        /// </summary>
        private static bool IsSafeIdentifier(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$");
        }
    }
}
