/*
 * Runs one of three demonstrations, picked by the first command-line argument, and prints each
 * step through Show, which turns a thrown exception into a printed line so that the following
 * steps still run. The engines path parses three decimals, hashes and encrypts a password, checks
 * a result against limits held in memory, computes a due date, resolves rules, and renders a label
 * from a data file it writes into the given folder. The online path finds the named database in
 * the stored list and runs service calls against it. The desktop path connects to the platform
 * services, authenticates a user, then fills LogonInfo before the mail and licence steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using CalroTec;
using CalroTec.Utils;
using ElroVel;
using LWCalculationEngine;
using LWPlatform;
using LWRoundOff;
using Microsoft.Practices.EnterpriseLibrary.Data;
using PRILETOR.LWALSContract;
using PRILETOR.LWCryptoService;
using PRILETOR.LWServiceDataContracts;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Models;
using Priletor.Online.Reporting.Service.Infrastructure.Bartender;

namespace Example
{
    /// <summary>
    /// A caller of the libraries: the engines, the Online jobs of one database and the desktop
    /// platform's logon steps, each printing what the parts return.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 1 with the usage text unless the command is known and the argument count matches
        /// exactly (engines needs six arguments in all). Otherwise it returns 0, even when every
        /// step printed an error, because Show catches those.
        /// </summary>
        public static int Main(string[] args)
        {
            // With no arguments the command is empty, matches nothing, and falls through to the
            // usage text.
            string command = args.Length > 0 ? args[0] : "";
            if (command == "engines" && args.Length == 6)
                Engines(args[1], args[2], args[3], args[4], args[5]);
            else if (command == "online" && args.Length == 2)
                Online(args[1]);
            else if (command == "desktop" && args.Length == 3)
                Desktop(args[1], args[2]);
            else
            {
                Console.WriteLine("usage: example engines RESULT LOW HIGH PASSWORD FOLDER | online DATABASE | desktop USER PASSWORD");
                return 1;
            }
            return 0;
        }

        /// <summary>Prints what a call returns, or the error that it ends at.</summary>
        private static void Show(string what, Func<object> call)
        {
            object result;
            try
            {
                result = call();
                // A string is not an IEnumerable<string>, so a single string prints unchanged,
                // while a list or array of strings such as {"A","B"} prints as "A, B".
                var list = result as IEnumerable<string>;
                if (list != null)
                    result = string.Join(", ", list);
            }
            catch (Exception ex)
            {
                // The first line of the message: Mono's SqlClient repeats it on the next ones.
                result = ex.GetBaseException().GetType().Name + ": " + ex.GetBaseException().Message.Split('\n')[0];
            }
            // A null result prints as just the label and ": ", because concatenating null adds
            // nothing.
            Console.WriteLine(what + ": " + result);
        }

        private static void Engines(string result, string low, string high, string password, string folder)
        {
            // The invariant culture makes "1.5" mean one and a half on any machine; a value that
            // is not a number throws here, outside Show, and ends the run.
            decimal resultValue = decimal.Parse(result, CultureInfo.InvariantCulture);
            decimal lowValue = decimal.Parse(low, CultureInfo.InvariantCulture);
            decimal highValue = decimal.Parse(high, CultureInfo.InvariantCulture);
            Show("CMath ADD(LOW, HIGH)", () => CMath.ADD(lowValue, highValue));
            Show("CMath DIV(HIGH, LOW)", () => CMath.DIV(highValue, lowValue));
            Show("CMath SQR(RESULT)", () => CMath.SQR(resultValue));
            Show("CMath LOG(RESULT)", () => CMath.LOG(resultValue));

            var crypto = new LWCryptoService();
            // Encrypted once, outside Show, so the value printed next is the same one that gets
            // decrypted, with the same flag, in the round trip.
            string encrypted = crypto.EncryptPassword(password, true);
            Show("SHA-1 hash of PASSWORD", () => crypto.GetHashValue(password));
            Show("PASSWORD encrypted", () => encrypted);
            Show("and decrypted", () => crypto.DecryptPassword(encrypted, true));

            var row = new object[,] { { "SAMPNO", "STRING", "S1" }, { "ACODE", "STRING", "ICP" }, { "ANALYTE", "STRING", "LEAD" }, { "RESULT", "STRING", result } };
            Show("checksum of the RESULT row S1/ICP/LEAD/RESULT", () => LWChecksumGenerator.GenerateChecksum(row, "RESULT", 1));
            Show("RESULT to 3 significant figures", () => new LWRoundOffCalculation().GetFormattedResult(result, 3));

            // The spec definitions and the platform flag as the database would give them; no
            // database is opened while they stand in the repository.
            var specMaster = new DataTable("SPECMASTER");
            foreach (string column in new[] { "SPECNAME", "SPECTYPE", "PRIORITY", "SEVERITY", "VIOLTYPE" })
                specMaster.Columns.Add(column);
            specMaster.Rows.Add("LSPEC", "GT", "1", "H", "1");
            specMaster.Rows.Add("USPEC", "LT", "1", "H", "4");
            var sysMgr = new DataTable("SYSMGR");
            sysMgr.Columns.Add("SYSMGROPT");
            sysMgr.Columns.Add("SYSMGRBVAL");
            sysMgr.Rows.Add("USE_62_PLATFORM", "-1");
            // DataSet.Tables.Add throws DuplicateNameException if a table of that name is already
            // present, and because this runs outside Show, that would end the run.
            SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables.Add(specMaster);
            SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables.Add(sysMgr);
            var limits = new DataTable();
            foreach (string column in new[] { "SPECNAME", "ANALYSISCODE", "ANALYTENAME", "NUMVALUE1", "NUMVALUE2", "TEXTVALUE" })
                limits.Columns.Add(column);
            // Passing null leaves NUMVALUE2 and TEXTVALUE empty (DBNull); LOW and HIGH go in as
            // the text typed on the command line.
            limits.Rows.Add("LSPEC", "ICP", "LEAD", low, null, null);
            limits.Rows.Add("USPEC", "ICP", "LEAD", high, null, null);
            var checkedResult = new Result { SAMPNO = "S1", ACODE = "ICP", ANALYTE = "LEAD", RESULT = result };
            // Database's constructor rejects only an empty connection string; a null factory fails
            // only once something asks for a connection or a command.
            var sampleSpecs = new SampleSpecs(new GenericDatabase("Provider=SQLOLEDB;Data Source=127.0.0.1", OleDbFactory.Instance));
            sampleSpecs.TheResultList.Add(checkedResult);
            // Validate writes the outcome into the same Result object added to TheResultList,
            // which is why its fields are read after it returns true.
            Show("RESULT against LSPEC LOW and USPEC HIGH", () => sampleSpecs.Validate(limits)
                ? "VIOLTYPE " + checkedResult.VIOLTYPE + ", VIOLVALUE " + checkedResult.VIOLVALUE + ", severity " + checkedResult.EnumSeverity
                : "not checked");

            var friday = new DateTime(2024, 3, 1, 9, 0, 0);
            // The invariant culture keeps the abbreviated day name in English, whatever the
            // machine's culture.
            Show("due 3 days after Fri 2024-03-01 09:00, weekend and holiday Tue 2024-03-05 skipped", () => DueDateEngine.CalculateDateWithHolidaysDelay(
                friday, friday.AddDays(3), new[] { new DateTime(2024, 3, 5) }, new[] { DayOfWeek.Saturday, DayOfWeek.Sunday }).ToString("ddd yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            Show("rule \"(true OR false) AND (false OR true)\"", () => StateManager.ResolveRule("(true OR false) AND (false OR true)"));
            Show("rules of SAMPLE", () => StateManager.GetSupportedRules("SAMPLE"));

            // The label's data file, as the reporting service writes it, and the label format
            // that ships beside the example.
            Directory.CreateDirectory(folder);
            string dataPath = Path.Combine(folder, "label.txt");
            File.WriteAllText(dataPath, "S1,ICP,LEAD," + result);
            Show("label preview", () =>
            {
                // The using block disposes the wrapper even if GenerateLabels throws; the format
                // file is looked up in the executable's folder, not in the working directory.
                using (var wrapper = new EngineWrapper())
                    wrapper.GenerateLabels(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Label.btw"), dataPath, folder, "label.pdf");
                string pdf = Path.Combine(folder, "label.pdf");
                // If no PDF was written, FileInfo.Length throws FileNotFoundException, and Show
                // prints that instead of a size.
                return pdf + ", " + new FileInfo(pdf).Length + " bytes";
            });
        }

        private static void Online(string databaseName)
        {
            List<DatabaseInfo> databases = new List<DatabaseInfo>();
            // The list is assigned inside the lambda, so Show can print the names while the list
            // is kept for the lookup; if the call throws, the list stays empty.
            Show("databases", () => (databases = DatabaseInfoStorage.Instance.GetDatabaseList()).Select(d => d.DatabaseName).ToList());
            // The name must match exactly, case included.
            DatabaseInfo database = databases.FirstOrDefault(d => d.DatabaseName == databaseName);
            if (database == null)
            {
                Console.WriteLine("no database " + databaseName);
                return;
            }

            var connectionInfo = new ConnectionInfo(database);
            Show("database server time", () => NinjectKernel.Get<IServiceLogic>().GetDatabaseServerTime(connectionInfo));
            Show("event-log entry", () =>
            {
                // Add returns nothing, so the lambda returns "added" to have something to print;
                // that text appears only if Add did not throw.
                NinjectKernel.Get<IEventLogLogic>().Add(connectionInfo, "Example run", EventType.NotAssigned, EventLevel.Information, new EnvironmentInfo(database));
                return "added";
            });
            // Result blocks until the task finishes; a failure arrives wrapped in an
            // AggregateException, and Show's GetBaseException prints the inner cause.
            Show("user fields", () => NinjectKernel.Get<IPageSettingServiceLogic>().GetUserFieldsAsync(connectionInfo).Result.Select(f => f.FieldName).ToList());
        }

        private static void Desktop(string userInitials, string password)
        {
            // As the logon form starts: ApplicationSpec.xml beside the example names the platform
            // server and the licence folder.
            Show("ApplicationSpec.xml read", () => AppSpec.ReadAppSpec());
            var platform = ConnectPlatformService.CreateInstance();
            // These start as null because out arguments assigned inside lambdas do not count as
            // definite assignment for the later reads; if a connection fails, the later call
            // throws NullReferenceException, which Show prints.
            ILWAuthentication authentication = null;
            ILWSession session = null;
            ILWLicense licence = null;
            Show("authentication service connected", () => platform.ConnectAuthenticationService(LogonInfo.PlatformServerPath, string.Empty, out authentication));
            Show("session service connected", () => platform.ConnectSessionService(LogonInfo.PlatformServerPath, string.Empty, out session));
            Show("licence service connected", () => platform.ConnectLicenseService(LogonInfo.PlatformServerPath, string.Empty, out licence));
            string[] databases = new string[0];
            Show("databases", () => databases = authentication.GetDatabaseList());

            // If no databases were listed, FirstOrDefault leaves DatabaseName null.
            var user = new LWUser { UserInitials = userInitials.ToUpperInvariant(), Password = password, DatabaseName = databases.FirstOrDefault() };
            // The label is built before the call, so it shows the initials and database as sent;
            // the ref argument replaces user with the service's copy, from which UserID is read.
            Show("user " + user.UserInitials + " authenticated on " + user.DatabaseName, () => authentication.AuthenticateUser(ref user) + ", user id " + user.UserID);

            // What a logon leaves for the parts that run after it.
            LogonInfo.UserID = user.UserID;
            LogonInfo.UserInitials = user.UserInitials;
            LogonInfo.Password = user.Password;
            LogonInfo.DatabaseName = user.DatabaseName;
            LogonInfo.DatabaseType = user.DatabaseType.ToString();
            Show("e-mail sent (022 result code)", () => new EmailServer().SendEMail("lab@example.org", "", "", "lims@example.org", "Example", "Sent by the example.", ""));

            // The control-file path in the label is read when the label is built, before
            // LWSerialInfoEx runs.
            Show("licence (control file in " + AppSpec.ControlFilePath + ")", () => LWLicense.LWSerialInfoEx(AppSpec.ControlFilePath, false));
        }
    }
}
