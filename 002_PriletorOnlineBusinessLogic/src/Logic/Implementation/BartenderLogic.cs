/*
 * Builds label data for a list of samples in two shapes, each over its own opened connection.
 * GetBartenderData writes CSV text. Its columns are a fixed leading set, then the site's user
 * field columns, then a fixed trailing set. It writes one row per analysis of a sample and repeats
 * the sample values on each row. GetStandardLabelsData returns sample rows as dictionaries. It
 * replaces the date columns with formatted date and time parts and the comment text with eight
 * comment keys.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.BartenderModels;
using Priletor.Online.Models.Enums;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class BartenderLogic : IBartenderLogic
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IBartenderQueries _bartenderQueries;

        public BartenderLogic(IConnectionFactory connectionFactory, IBartenderQueries bartenderQueries)
        {
            _connectionFactory = connectionFactory;
            _bartenderQueries = bartenderQueries;
        }

        /// <summary>
        /// Leading CSV columns, in output order. Most come from the sample query, while BOTTLETYPE
        /// and ANAMES are filled from each row's analysis.
        /// </summary>
        private readonly string[] _headersFirst =
        {
            "SAMPNO", "NLABELS", "CURRENT_STATE", "OWNER", "LOCCODE", "LOCDESCR", "LOGBATCH", "LOGUSER", "SUBDATE", "SAMPCOL",
            "COLDATE", "DUEDATE", "DOVAL", "VALUSER", "VALDATE", "REPNAME", "REPCOPIES", "DCOPY", "REPDATE", "REPADD1", "REPADD2",
            "REPADD3", "REPADD4", "REPADD5", "DOINV", "INVNAME", "BILLRATE", "PRICELIST", "INVDATE", "INVNO", "INVADD1",
            "INVADD2", "INVADD3", "INVADD4", "INVADD5", "PONUMBER", "PROJECT", "DOSPEC", "COMTMASK", "EXPDATE", "BOTTLETYPE",
            "ANAMES", "REQTIME", "COLOKTIME", "DEPARTMENT"
        };

        /// <summary>
        /// Trailing CSV columns, all filled from the analysis record of each row.
        /// </summary>
        private readonly string[] _headersLast =
        {
            "BOTTLEDESC", "ADUEDATE", "CONTAINER_ID", "ADEPT", "ANALYSES"
        };

        public string GetBartenderData(ConnectionInfo connectionInfo, string[] samples, int groupBy)
        {
            var csvBuilder = new StringBuilder();

            using (var conn = _connectionFactory.GetConnection(connectionInfo))
            {
                conn.Open();

                var userFieldsColumns = _bartenderQueries.GetUserFieldsColumns(conn);
                // A null result counts as no user fields, so the CSV then holds only the fixed
                // columns.
                if (userFieldsColumns == null)
                    userFieldsColumns = new string[] { };

                // A user field with the same name as a leading column is dropped, so that column
                // is not requested twice.
                userFieldsColumns = userFieldsColumns.Except(_headersFirst).ToArray();

                // Union keeps first-occurrence order and removes duplicates. This gives the
                // leading columns, then the user fields, then the trailing columns, each name
                // once.
                var headers = _headersFirst.Union(userFieldsColumns).Union(_headersLast).ToArray();
                // Header names are quoted but not escaped. This line fixes the column order that
                // every data row follows.
                csvBuilder.AppendLine(string.Join(",", headers.Select(x => "\"" + x + "\"")));

                // The four flag columns are requested separately as boolean columns. NLABELS,
                // BOTTLETYPE and ANAMES are left out of the plain column list.
                var samplesData = _bartenderQueries.GetData(conn, connectionInfo.IsOracle, samples, new BartenderRequestModel
                {
                    SampleColumns = _headersFirst.Except(new[] { "DOVAL", "DCOPY", "DOINV", "DOSPEC", "NLABELS", "BOTTLETYPE", "ANAMES" }),
                    SampleBooleanColumns = new[] { "DOVAL", "DCOPY", "DOINV", "DOSPEC" },
                    UserFieldColumns = userFieldsColumns
                });

                // groupBy is cast straight to BartenderGrouping and passed to the analysis query.
                var analysesData = _bartenderQueries.GetAnalysesData(conn, connectionInfo.IsOracle, samples, (BartenderGrouping)groupBy);


                // Every header except these seven per-analysis columns is read from the sample
                // record.
                var remainingHeaders = headers.Except(new[] { "BOTTLETYPE", "ANAMES", "BOTTLEDESC", "ADUEDATE", "CONTAINER_ID", "ADEPT", "ANALYSES" });
                foreach (var sample in samplesData)
                {
                    // Analyses are matched by comparing the sample's SAMPNO, as text, with each
                    // analysis SampNo. The whole analysis list is scanned for every sample.
                    var analyses = analysesData.Where(x => x.SampNo == sample["SAMPNO"].ToString()).ToArray();
                    if (!analyses.Any())
                    {
                        // A sample with no analyses still gets one row, built from an empty
                        // analysis model, so its per-analysis columns come out empty.
                        analyses = new[] { new BartenderAnalysisModel { } };
                    }

                    // Example: a sample with three matching analyses yields three rows that repeat
                    // the same sample values and differ only in the analysis columns.
                    foreach (var analysis in analyses)
                    {
                        var row = new List<string>(headers.Length);

                        foreach (var header in headers)
                        {
                            if (remainingHeaders.Contains(header))
                            {
                                // A null sample value becomes an empty string. Any other value
                                // uses its ToString form, so culture-sensitive types follow the
                                // current culture.
                                row.Add(sample[header] == null ? string.Empty : sample[header].ToString());
                            }
                            else
                            {
                                switch (header)
                                {
                                    case "BOTTLETYPE":
                                        row.Add(analysis.BottleType ?? string.Empty);
                                        break;
                                    case "ANAMES":
                                        row.Add(analysis.ANames ?? string.Empty);
                                        break;
                                    case "BOTTLEDESC":
                                        row.Add(analysis.BottleDesc ?? string.Empty);
                                        break;
                                    case "ADUEDATE":
                                        // The analysis due date is formatted with the invariant
                                        // culture, so its text does not change with the server's
                                        // culture settings.
                                        row.Add(analysis.ADueDate.HasValue ? analysis.ADueDate.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
                                        break;
                                    case "CONTAINER_ID":
                                        row.Add(analysis.ContainerId ?? string.Empty);
                                        break;
                                    case "ADEPT":
                                        row.Add(analysis.ADept ?? string.Empty);
                                        break;
                                    case "ANALYSES":
                                        row.Add(analysis.Analyses ?? string.Empty);
                                        break;
                                    default:
                                        row.Add(string.Empty);
                                        break;
                                }
                            }
                        }

                        // Values are wrapped in quotes and quotes inside a value are doubled.
                        csvBuilder.AppendLine(string.Join(",", row.Select(x => "\"" + x.Replace("\"", "\"\"") + "\"")));
                    }
                }
            }

            return csvBuilder.ToString();
        }

        public IEnumerable<IDictionary<string, object>> GetStandardLabelsData(ConnectionInfo connectionInfo, string[] samples)
        {
            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();

                var userFieldsColumns = _bartenderQueries.GetUserFieldsColumns(connection);
                if (userFieldsColumns == null)
                    userFieldsColumns = new string[] { };

                // The same open connection serves the user field lookup and the sample query. Each
                // returned row is a dictionary that is edited in place below.
                var samplesData = _bartenderQueries.GetSamplesData(connection, connectionInfo.IsOracle, samples, userFieldsColumns);

                foreach (var sample in samplesData)
                {
                    // The cast accepts only null or a boxed DateTime, and the key must be present.
                    // ToShortDateString and ToShortTimeString use the current culture.
                    var locDate = (System.DateTime?)sample["LOCDATE"];
                    // Add fails if the key already exists, so the query rows must not already
                    // contain TDAT. The source column is removed once its parts are added.
                    sample.Add("TDAT", (locDate.HasValue) ? locDate.Value.ToShortDateString() : null);
                    sample.Remove("LOCDATE");

                    var colDate = (System.DateTime?)sample["COLDATE"];
                    // COLDATE and SUBDATE are each split into a date key and a time key, for
                    // example COLDATE into CDAT and CTIM. A null date gives null in both keys.
                    sample.Add("CDAT", (colDate.HasValue) ? colDate.Value.ToShortDateString() : null);
                    sample.Add("CTIM", (colDate.HasValue) ? colDate.Value.ToShortTimeString() : null);
                    sample.Remove("COLDATE");

                    var subDate = (System.DateTime?)sample["SUBDATE"];
                    sample.Add("SDAT", (subDate.HasValue) ? subDate.Value.ToShortDateString() : null);
                    sample.Add("STIM", (subDate.HasValue) ? subDate.Value.ToShortTimeString() : null);
                    sample.Remove("SUBDATE");

                    var dueDate = (System.DateTime?)sample["DUEDATE"];
                    sample.Add("DDAT", (dueDate.HasValue) ? dueDate.Value.ToShortDateString() : null);
                    sample.Remove("DUEDATE");



                    // A null comment is treated as empty text, and the eight comment keys below
                    // are still added.
                    var commentText = (sample["COMMENTTEXT"] == null) ? string.Empty : sample["COMMENTTEXT"].ToString();

                    var comments = new List<string>();
                    comments.AddRange(commentText.SplitBy(ConfigurationConstants.STANDARD_LABELS_COMMENT_LENGTH));

                    // Exactly eight keys, COM1 to COM8, are always added. Pieces past the eighth
                    // are dropped and missing ones are empty. Example: three pieces fill COM1 to
                    // COM3, and COM4 to COM8 become empty strings.
                    for (var i = 0; i < 8; i++)
                    {
                        if (comments.Count > i)
                            sample.Add(string.Format("COM{0}", i + 1), comments[i]);
                        else
                            sample.Add(string.Format("COM{0}", i + 1), string.Empty);
                    }
                    sample.Remove("COMMENTTEXT");
                }

                return samplesData;
            }
        }
    }
}
