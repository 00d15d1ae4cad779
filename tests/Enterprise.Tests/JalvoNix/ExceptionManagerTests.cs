/*
 * Publishes exceptions through the static ExceptionManager and checks what each publisher writes.
 * The first test sets the manager's static properties, publishes a thrown exception that carries a
 * LASTSQL data entry, then parses the XML file named after the application and checks its
 * attributes. The second passes XML fragments to the section handler's Create and reads back the
 * overall mode and each publisher's settings. The third calls the text publisher twice against one
 * temporary file. The class joins the dialogs collection, so xUnit does not run it in parallel
 * with other members of that collection, which share the manager's static state.
 */
using System;
using System.IO;
using System.Xml;
using JalvoNix;
using Xunit;

namespace Enterprise.Tests.JalvoNix
{
	/// <summary>
	/// Publishing exceptions: the configuration section, the publisher filters, and the default
	/// XML publisher, which writes to a file when it has no database.
	/// </summary>
	[Collection(Enterprise.Tests.LWPlatform033.DialogsCollection.Name)]
	public class ExceptionManagerTests
	{
		/// <summary>
		/// Parses a fragment and returns its root element, the node the section handler's Create
		/// receives.
		/// </summary>
		private static XmlNode Section(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		[Fact]
		public void WithoutAConfiguredSectionTheXmlPublisherWritesTheExceptionToTheApplicationFile()
		{
			// A GUID in "N" format (32 hex digits, no hyphens) makes the application name, and so
			// the file name, unique to this run, so a file left by an earlier run cannot satisfy
			// the assertions.
			string application = "JalvoNixPublish" + Guid.NewGuid().ToString("N");
			// The folder and file name are joined by hand with a backslash. Trimming both slash
			// kinds first keeps a single separator whether or not the base directory ends in one.
			string file = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + @"\" + application + ".xml";
			// These static settings outlive the test: only IsWebApplication is reset in finally,
			// so the null connection and the unique name stay set afterwards.
			ExceptionManager.ApplicationName = application;
			ExceptionManager.TheConnection = null;
			ExceptionManager.IsWebApplication = true;
			ExceptionManager.UserInitials = "JDO";
			try
			{
				Exception exception;
				// Throwing rather than just constructing gives the exception a stack trace in this
				// class, which the ErrorClass assertion below expects to see reported.
				try
				{
					throw new InvalidOperationException("Sample 42 is locked");
				}
				catch (InvalidOperationException thrown)
				{
					exception = thrown;
				}
				// The "LASTSQL" key in Exception.Data is expected back as the LastSQL attribute of
				// the Exception element.
				exception.Data.Add("LASTSQL", "SELECT * FROM SAMPLE WHERE SAMPNO = '42'");

				ExceptionManager.Publish(exception);

				XmlDocument written = new XmlDocument();
				// ReadAllText throws if no file was written, so a publish that wrote nothing fails
				// here.
				written.LoadXml(File.ReadAllText(file));
				XmlElement info = (XmlElement)written.SelectSingleNode("ExceptionInformation/AdditionalInformationProperty");
				XmlElement element = (XmlElement)written.SelectSingleNode("ExceptionInformation/Exception");
				// "True" with a capital T is the form bool.ToString produces.
				Assert.Equal("True", info.GetAttribute("ISWEBAPPLICATION"));
				Assert.Equal("JDO", info.GetAttribute("UserInitials"));
				Assert.Equal("System.InvalidOperationException", element.GetAttribute("ExceptionType"));
				Assert.Equal("Sample 42 is locked", element.GetAttribute("Message"));
				Assert.Equal("SELECT * FROM SAMPLE WHERE SAMPNO = '42'", element.GetAttribute("LastSQL"));
				Assert.Equal(typeof(ExceptionManagerTests).FullName, element.GetAttribute("ErrorClass"));
				// GetAttribute returns "" both for an empty attribute and for a missing one, so
				// this only shows that Detail2 carries no text.
				Assert.Equal("", element.GetAttribute("Detail2"));
			}
			finally
			{
				ExceptionManager.IsWebApplication = false;
				// File.Delete does not throw for a missing file, so cleanup still runs when the
				// publish wrote nothing.
				File.Delete(file);
			}
		}

		[Fact]
		public void TheSectionGivesEachPublisherItsModeFormatFiltersAndSettings()
		{
			// Create gets null for parent and context, so only the section node counts. The first
			// publisher names an assembly, include "*" and the xml format. The second is switched
			// off, excludes ArgumentException and adds a fileName attribute.
			ExceptionManagementSettings settings = (ExceptionManagementSettings)new ExceptionManagerSectionHandler().Create(null, null, Section(
				"<exceptionManagement mode='on'>" +
				"<publisher assembly='JalvoNix' type='JalvoNix.ExceptionXMLPublisher' include='*' exceptionFormat='xml'/>" +
				"<publisher mode='off' type='JalvoNix.ExceptionPublisher' exclude='System.ArgumentException' fileName='c:\\log.txt'/>" +
				"</exceptionManagement>"));

			Assert.Equal(ExceptionManagementMode.On, settings.Mode);
			// Publishers are expected in document order, so index 0 is the XML publisher and index
			// 1 the text one.
			Assert.Equal(2, settings.Publishers.Count);
			PublisherSettings xml = (PublisherSettings)settings.Publishers[0];
			PublisherSettings text = (PublisherSettings)settings.Publishers[1];
			Assert.Equal(PublisherFormat.Xml, xml.ExceptionFormat);
			Assert.Equal("JalvoNix.ExceptionXMLPublisher", xml.TypeName);
			Assert.Equal(PublisherMode.Off, text.Mode);
			// The second publisher has no exceptionFormat attribute, so Exception is the format
			// expected when the attribute is absent.
			Assert.Equal(PublisherFormat.Exception, text.ExceptionFormat);
			// An attribute with no property of its own, such as fileName, is kept by name in
			// OtherAttributes.
			Assert.Equal("c:\\log.txt", text.OtherAttributes["fileName"]);
			// A section with mode 'off' and no publisher elements still parses, with mode Off.
			Assert.Equal(ExceptionManagementMode.Off, ((ExceptionManagementSettings)new ExceptionManagerSectionHandler().Create(null, null,
				Section("<exceptionManagement mode='off'/>"))).Mode);
		}

		[Fact]
		public void TheTextPublisherAppendsTheCallerAndTheExceptionToItsFile()
		{
			string file = Path.Combine(Path.GetTempPath(), "JalvoNixText" + Guid.NewGuid().ToString("N") + ".txt");
			try
			{
				var additional = new System.Collections.Specialized.NameValueCollection { { "UserInitials", "JDO" } };
				var settings = new System.Collections.Specialized.NameValueCollection { { "fileName", file } };
				// The target file is passed under the "fileName" key, the same key the section
				// keeps in OtherAttributes. The second call passes null additional information,
				// and both messages are expected in the file afterwards.
				new ExceptionPublisher().Publish(new TimeoutException("No answer"), additional, settings);
				new ExceptionPublisher().Publish(new TimeoutException("Second"), null, settings);

				string text = File.ReadAllText(file);
				// Additional entries appear as "name:value", and the exception in the "type:
				// message" form that Exception.ToString begins with.
				Assert.Contains("UserInitials:JDO", text);
				Assert.Contains("System.TimeoutException: No answer", text);
				Assert.Contains("System.TimeoutException: Second", text);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
