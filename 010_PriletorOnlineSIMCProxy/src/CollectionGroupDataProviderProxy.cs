using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LWDocDataProvider;
using LWPlatform;
using LWSIMCServer;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.SIMCProxy
{
	// Inside the namespace, so that SIMC names the SIMC server and not the namespace Priletor.Online.SIMC.
	using SIMC = LWSIMCServer.SIMC;

	/// <summary>
	/// Loads collection-group report data into a DataSet typed by the CollectionGroupReport schema.
	/// </summary>
	public  class CollectionGroupDataProviderProxy
	{
		private readonly CollectionGroupDataProvider _collectionGroupDataProvider;

		public CollectionGroupDataProviderProxy(
			SimcConnectionInfo simcConnectionInfo,
			string lwDataPath,
			string lwExePath
		)
		{
			// Force SIMC to use LWX_STUDYRESULT for CalcResult
			SIMC.use_62_platform = true;

			// Initializes static properties.
			LogonInfo.ConnectionString = simcConnectionInfo.ConnectionString;
			// These LogonInfo settings and the platform flag are static, so each new proxy
			// overwrites them for the whole process.
			LogonInfo.DataPath = lwDataPath;
			LogonInfo.ExePath = lwExePath;

			// Initializes an instance of LWDocdataProvider,
			// it will communicate with the DBMS to fetch data for report.
			_collectionGroupDataProvider = new CollectionGroupDataProvider(
				simcConnectionInfo.UserName,
				simcConnectionInfo.DatabaseName,
				simcConnectionInfo.DatabaseType,
				simcConnectionInfo.ConnectionString
			);
		}

		/// <summary>
		/// A null samples array throws before any data is fetched.
		/// </summary>
		public DataSet GenerateDataSet(long? collectionGroupId, string[] samples)
		{
			// Use passed in Cooc and samples to fetch data.
			var documentData = _collectionGroupDataProvider.BuildDocumentData(collectionGroupId, samples.ToList());

			var dataSet = new DataSet
			{
				Locale = CultureInfo.CurrentCulture
			};

			// The XML is read as UTF-8 bytes and loaded against the schema file in ExePath; any
			// inline schema is ignored.
			using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(documentData)))
			{
				// Reads schema of this data model.
				dataSet.ReadXmlSchema(LogonInfo.ExePath + "\\" + "CollectionGroupReport.xsd");

				// ReadXML is same as reading string data.
				dataSet.ReadXml(memoryStream, XmlReadMode.IgnoreSchema);
			}
			
			return dataSet;
		}
	}
}
