using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using LWDocDataProvider;
using LWPlatform;
using LWSIMCServer;
using Priletor.Online.Common.DBConnection;
using DataTable = System.Data.DataTable;

namespace Priletor.Online.SIMCProxy
{
	// Inside the namespace, so that SIMC names the SIMC server and not the namespace Priletor.Online.SIMC.
	using SIMC = LWSIMCServer.SIMC;

	/// <summary>
	/// Loads report data for one named data model into a DataSet.
	/// </summary>
	public class DocDataProviderProxy
	{
		private readonly string _dataModelName;
		private readonly DocDataProvider _docDataProvider;

		public DocDataProviderProxy(
			SimcConnectionInfo simcConnectionInfo,
			string dataModel,
			string lwDataPath,
			string lwExePath
		)
		{
			// The model name is upper-cased only when it is used, so callers may pass any casing.
			_dataModelName = dataModel;
			
			// Force SIMC to use LWX_STUDYRESULT for CalcResult
			SIMC.use_62_platform = true;

			// Initializes static properties.
			LogonInfo.ConnectionString = simcConnectionInfo.ConnectionString;
			LogonInfo.DataPath = lwDataPath;
			LogonInfo.ExePath = lwExePath;

			// Initializes an instance of LWDocdataProvider,
			// it will communicate with the DBMS to fetch data for report.
			_docDataProvider = new DocDataProvider(
				simcConnectionInfo.UserName,
				simcConnectionInfo.DatabaseName,
				simcConnectionInfo.DatabaseType,
				simcConnectionInfo.ConnectionString
			);
		}

		/// <summary>
		/// Samples are joined with single spaces, e.g. {"A","B"} gives "A B"; an empty array makes
		/// Aggregate throw.
		/// </summary>
		public DataSet GenerateDataSet(string[] samples)
		{
			// Initializes DataModel object,
			// which contains all data needed to generate report finally.
			string sampleList = samples.Length == 1 ? samples[0] : samples.Aggregate((x1, x2) => $"{x1} {x2}");

			_docDataProvider.Initialize(sampleList, false);

			// Use the name of DataModel to fetch data for report.
			_docDataProvider.GetDocumentData(
				_dataModelName.ToUpperInvariant(),
				false
			);

			var dataSet = new DataSet { Locale = CultureInfo.CurrentCulture };

			// The schema comes from the XML itself here, unlike the collection-group proxy, which
			// reads an external XSD.
			using (var stringReader = new StringReader(_docDataProvider.DocDataXML))
			{
				// Reads schema of this data model.
				dataSet.ReadXml(stringReader);
			}

			return dataSet;
		}
	}
}
