/*
 * Collects SQL statements alongside one shared Dapper parameter set and joins them into a single
 * script or several chunked scripts. For Oracle, each statement is terminated with a semicolon and
 * the batch is wrapped in a BEGIN/END block; otherwise statements are only separated by newlines.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Priletor.Online.DirectQueryLib.Utils {
    public class QBulk {

		private readonly List<string> Queries;
		public bool IsOracle { get; private set; }

		public QBulk(bool isOracle) {
			Queries = new List<string>();
			IsOracle = isOracle;
			DynamicParameters = new DynamicParameters();
		}

		public DynamicParameters DynamicParameters { get; private set; }

		public void Add(string sql) {
			if (string.IsNullOrWhiteSpace(sql)) {
				return;
			}
			Queries.Add(sql);
		}

		public void AddRange(IEnumerable<string> sqls) {
			if (sqls == null) {
				return;
			}
			// Unlike Add, entries here are not checked for null or blank text.
			Queries.AddRange(sqls);
		}

		public bool Any() => Queries.Any();

		public List<string> GetChunkedQueries(int chunkSize) {
			var result = new List<string>();
			// Rounds up, so 5 queries with chunkSize 2 gives (5 + 2 - 1) / 2 = 3 chunks holding 2,
			// 2 and 1 statements; no queries gives no chunks.
			int pageCount = (Queries.Count + chunkSize - 1) / chunkSize;
			for (int pageIndex = 0; pageIndex <= (pageCount - 1); pageIndex++) {
				var queryChunk = Queries.Skip(pageIndex * chunkSize).Take(chunkSize);

				var sb = new StringBuilder();
				if (IsOracle) sb.AppendLine("BEGIN");
				foreach (var item in queryChunk) {
					sb.Append(item);
					if (IsOracle) {
						sb.AppendLine(";");
					} else {
						sb.AppendLine();
					}
				}
				if (IsOracle) sb.AppendLine("END;");
				result.Add(sb.ToString());
			}
			return result;
		}

		public override string ToString() {
			// A lone statement is returned unchanged, without the Oracle wrapper or a trailing
			// semicolon.
			if (Queries.Count == 1) {
				return Queries[0];
			}

			var sb = new StringBuilder();
			if (IsOracle) sb.AppendLine("BEGIN");
			foreach (var item in Queries) {
				sb.Append(item);
				if (IsOracle) {
					sb.AppendLine(";");
				} else {
					sb.AppendLine();
				}
			}
			if (IsOracle) sb.AppendLine("END;");
			return sb.ToString();
		}
	}
}
