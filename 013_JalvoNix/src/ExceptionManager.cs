using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Xml;
using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
    /// <summary>
    /// Hands an exception to the publishers of the exceptionManagement configuration section.
    /// Publishers in Xml format get the exception as an ExceptionInformation document, the others
    /// get the exception itself. The static fields describe the caller (application, user,
    /// workstation, database); a web caller sets them before each Publish (WebExceptionHandler).
    /// </summary>
    public static class ExceptionManager
    {
        public const string SectionName = "exceptionManagement";

        public static string ApplicationName = string.Empty;
        public static string DatabaseType = string.Empty;
        public static bool IsWebApplication;
        public static Database TheConnection;
        public static int UserID;
        public static string UserInitials = string.Empty;
        public static string WorkStationID = string.Empty;

        /// <summary>
        /// Publishes the exception. A publisher that fails is logged to the error file and the
        /// others still run; Publish itself never throws.
        /// </summary>
        public static void Publish(Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            ExceptionManagementSettings settings = ReadSettings();
            if (settings.Mode == ExceptionManagementMode.Off)
            {
                return;
            }
            foreach (PublisherSettings publisher in settings.Publishers)
            {
                if (publisher.Mode == PublisherMode.Off || !publisher.IsExceptionFiltered(exception.GetType()))
                {
                    continue;
                }
                try
                {
                    object instance = Activator.CreateInstance(ResolveType(publisher));
                    if (publisher.ExceptionFormat == PublisherFormat.Xml)
                    {
                        IExceptionXmlPublisher xmlPublisher = (IExceptionXmlPublisher)instance;
                        xmlPublisher.TheConnection = TheConnection;
                        xmlPublisher.ApplicationName = ApplicationName;
                        xmlPublisher.ApplicationPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
                        xmlPublisher.Publish(SerializeToXml(exception), publisher.OtherAttributes);
                    }
                    else
                    {
                        ((IExceptionPublisher)instance).Publish(exception, AdditionalInformation(), publisher.OtherAttributes);
                    }
                }
                catch (Exception publisherException)
                {
                    LWErrorHandler.LogErrorToFile(publisherException, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }
            }
        }

        /// <summary>
        /// The configured section; without one (or when it cannot be read) exceptions go to the
        /// ExceptionXMLPublisher in Xml format, the publisher the configuration writer installs.
        /// </summary>
        internal static ExceptionManagementSettings ReadSettings()
        {
            ExceptionManagementSettings settings = null;
            try
            {
                settings = ConfigurationManager.GetSection(SectionName) as ExceptionManagementSettings;
            }
            catch (ConfigurationErrorsException ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.CONFIG_INFO_POINT.ToString());
            }
            if (settings == null)
            {
                settings = new ExceptionManagementSettings();
                PublisherSettings publisher = new PublisherSettings();
                publisher.TypeName = typeof(ExceptionXMLPublisher).FullName;
                publisher.ExceptionFormat = PublisherFormat.Xml;
                publisher.IncludeTypes = "*";
                settings.AddPublisher(publisher);
            }
            return settings;
        }

        private static Type ResolveType(PublisherSettings publisher)
        {
            // The publishers of this assembly are found by type name whatever assembly name the
            // configuration gives.
            Type type = typeof(ExceptionManager).Assembly.GetType(publisher.TypeName);
            if (type == null)
            {
                type = Assembly.Load(publisher.AssemblyName).GetType(publisher.TypeName, true);
            }
            return type;
        }

        private static NameValueCollection AdditionalInformation()
        {
            NameValueCollection info = new NameValueCollection();
            info.Add("ISWEBAPPLICATION", IsWebApplication.ToString());
            info.Add("ApplicationName", ApplicationName ?? string.Empty);
            info.Add("UserID", UserID.ToString());
            info.Add("UserInitials", UserInitials ?? string.Empty);
            info.Add("WorkStationID", WorkStationID ?? string.Empty);
            info.Add("MachineName", Environment.MachineName);
            info.Add("TimeStamp", DateTime.Now.ToString());
            return info;
        }

        /// <summary>
        /// ExceptionInformation with the caller's details as the first child and the exception as
        /// the second, every attribute present (empty when unknown), as ExceptionXMLPublisher reads
        /// them. LastSQL and Detail2 come from the exception's LASTSQL and DETAIL2 data.
        /// </summary>
        internal static XmlDocument SerializeToXml(Exception exception)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("ExceptionInformation");
            document.AppendChild(root);

            XmlElement info = document.CreateElement("AdditionalInformationProperty");
            NameValueCollection additional = AdditionalInformation();
            foreach (string key in additional)
            {
                info.SetAttribute(key, additional[key]);
            }
            root.AppendChild(info);

            MethodBase targetSite = exception.TargetSite;
            Type declaringType = targetSite == null ? null : targetSite.DeclaringType;
            AssemblyName assemblyName = declaringType == null ? null : declaringType.Assembly.GetName();
            XmlElement element = document.CreateElement("Exception");
            element.SetAttribute("ExceptionType", exception.GetType().FullName);
            element.SetAttribute("Message", exception.Message ?? string.Empty);
            element.SetAttribute("Source", exception.Source ?? string.Empty);
            element.SetAttribute("ErrorAssembly", assemblyName == null ? string.Empty : assemblyName.Name);
            element.SetAttribute("AssemblyVersion", assemblyName == null ? string.Empty : assemblyName.Version.ToString());
            element.SetAttribute("ErrorClass", declaringType == null ? string.Empty : declaringType.FullName);
            element.SetAttribute("TargetSite", targetSite == null ? string.Empty : targetSite.Name);
            element.SetAttribute("LastSQL", Convert.ToString(exception.Data["LASTSQL"]));
            element.SetAttribute("Detail2", Convert.ToString(exception.Data["DETAIL2"]));
            element.SetAttribute("StackTrace", exception.StackTrace ?? string.Empty);
            root.AppendChild(element);
            return document;
        }
    }
}
