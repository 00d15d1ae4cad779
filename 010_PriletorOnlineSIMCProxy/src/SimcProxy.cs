using System;
using System.Data;
using System.IO;
using System.ServiceModel;
using LWSIMCServer;
using Priletor.Online.Common.DBConnection;
using Serilog;

namespace Priletor.Online.SIMCProxy
{
	/// <summary>
	/// Exports loaded samples as a DataSet shaped by an external SIMC schema file.
	/// </summary>
	public class SimcProxy
	{
		private readonly SimcConnectionInfo _connectionInfo;

		/// <summary>
		/// Initializes a new instance of the <see cref="SimcProxy" /> class.
		/// </summary>
		public SimcProxy(SimcConnectionInfo connectionInfo)
		{
			_connectionInfo = connectionInfo;
		}

		/// <summary>
		/// Gets the data table.
		/// </summary>
		/// <param name="simcPath">The simc path.</param>
		/// <param name="samples">The samples.</param>
		/// <returns>data table</returns>
		/// <exception cref="Exception">Error in SIMC container</exception>
		public DataSet GetDataSet(string simcPath, string[] samples)
		{
			Log.Debug("SIMC start");

			// The schema file is checked first, so a missing file fails with FileNotFoundException
			// and not as a fault.
			EnsureSimcExists(simcPath);

			DataSet dataSet;
			try
			{
				// The static platform flag is set after construction here, while the other proxies
				// set it before.
				var objSIMC = new LWSIMCServer.SIMC(_connectionInfo.UserName, _connectionInfo.DatabaseName, _connectionInfo.DatabaseType, _connectionInfo.ConnectionString);

				// Force SIMC to use LWX_STUDYRESULT for CalcResult
				LWSIMCServer.SIMC.use_62_platform = true;


				objSIMC.LoadFromDatabase(samples);
				var stringReader = new StringReader(objSIMC.SaveAsXML());
				dataSet = new DataSet();
				dataSet.ReadXmlSchema(simcPath);
				dataSet.ReadXml(stringReader, XmlReadMode.IgnoreSchema);
				// AcceptChanges marks the loaded rows unchanged, so the DataSet does not report
				// them as pending changes.
				dataSet.AcceptChanges();
			}
			catch (Exception ex)
			{
				Log.Error($"SIMC container error: {ex.Message}");
				Log.Verbose(ex.ToString());
				// Callers get a generic fault; the details go only to the log.
				throw new FaultException("SIMC container error");
			}

			Log.Debug("SIMC finish");
			return dataSet;
		}

		private void EnsureSimcExists(string simcPath)
		{
			var fileInfo = new FileInfo(simcPath);
			if (!fileInfo.Exists)
			{
				Log.Error($"SIMC file not found ({simcPath})");
				throw new FileNotFoundException($"SIMC file not found ({simcPath})");
			}
		}
	}
}
