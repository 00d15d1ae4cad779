// Stand-in for the platform server's WCF services: authentication, session, licence, e-mail and
// messaging. The real services run on the platform server, which is not part of this code base.
// This program hosts the contracts of PRILETOR.LWALSContract and PRILETOR.LWServiceContracts at the
// net.tcp addresses that 033 (ConnectPlatformService, ConnectLWDataService) builds, with the same
// binding. Databases, users, languages and workstation exceptions come from App.config; sessions and
// messages are kept in memory; mails are written to the outbox folder. The licence service and the
// session members that report licence seats always refuse. It runs until it is stopped.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceContracts;
using PRILETOR.LWServiceDataContracts;

namespace LWPlatformServices
{
    public static class Program
    {
        public static void Main()
        {
            var hosts = new[]
            {
                Host(typeof(AuthenticationService), typeof(ILWAuthentication), "AuthenticationAddress"),
                Host(typeof(SessionService), typeof(ILWSession), "SessionAddress"),
                Host(typeof(LicenseService), typeof(ILWLicense), "LicenseAddress"),
                Host(typeof(MailAndMessageService), typeof(ILWEmailService), "EmailAddress", typeof(ILWMessaging), "MessagingAddress"),
            };
            Console.WriteLine("Serving " + string.Join(", ", PlatformConfig.Databases.Select(d => d.DatabaseName)) + ". Stop with Ctrl+C or kill.");
            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(hosts);
        }

        /// <summary>
        /// The binding of 033's callers: net.tcp without security, largest messages, no time-outs. The
        /// endpoints of one host listen on their port's root, so that e-mail and messaging share port 9003
        /// (Mono opens one listener per listen address).
        /// </summary>
        private static ServiceHost Host(Type service, params object[] contractsAndKeys)
        {
            var host = new ServiceHost(service);
            var binding = new NetTcpBinding { MaxBufferPoolSize = int.MaxValue, MaxReceivedMessageSize = int.MaxValue, SendTimeout = TimeSpan.MaxValue, ReceiveTimeout = TimeSpan.MaxValue };
            binding.Security.Mode = SecurityMode.None;
            for (int i = 0; i < contractsAndKeys.Length; i += 2)
            {
                var address = new Uri(ConfigurationManager.AppSettings[(string)contractsAndKeys[i + 1]]);
                host.AddServiceEndpoint((Type)contractsAndKeys[i], binding, address, new Uri(address.GetLeftPart(UriPartial.Authority)));
                Console.WriteLine("Listening on " + address);
            }
            host.Open();
            return host;
        }
    }

    /// <summary>The databases, users, languages and workstation exceptions of the "platform" section of App.config.</summary>
    public static class PlatformConfig
    {
        private static readonly XElement Section = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Root.Element("platform");

        public static readonly List<LWRegistry> Databases = Section.Elements("database").Select(d => new LWRegistry
        {
            DatabaseName = (string)d.Attribute("name"),
            DatabaseType = (LWDatabaseType)Enum.Parse(typeof(LWDatabaseType), (string)d.Attribute("type"), true),
            ConnectionString = (string)d.Attribute("connectionString"),
            ExePath = (string)d.Attribute("exePath") ?? string.Empty,
            DataPath = (string)d.Attribute("dataPath") ?? string.Empty,
        }).ToList();

        public static readonly List<XElement> Users = Section.Elements("user").ToList();

        public static readonly List<LWLanguage> Languages = Section.Elements("language").Select(l => new LWLanguage
        {
            LanguageID = (int)l.Attribute("id"),
            LanguageName = (string)l.Attribute("name"),
            Description = (string)l.Attribute("name"),
            Culture = (string)l.Attribute("culture"),
        }).ToList();

        public static readonly List<LWWorkstationException> WorkstationExceptions = Section.Elements("workstationException").Select(w => new LWWorkstationException
        {
            WorkstationID = (string)w.Attribute("workstation"),
            WSExceptionCode = (string)w.Attribute("code"),
            DatabaseName = (string)w.Attribute("database"),
            WSRegistryValue = (string)w.Attribute("value"),
        }).ToList();

        public static LWRegistry Database(string name)
        {
            return Databases.FirstOrDefault(d => string.Equals(d.DatabaseName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
