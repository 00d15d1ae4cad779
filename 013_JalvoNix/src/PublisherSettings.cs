using System;
using System.Collections.Specialized;

namespace JalvoNix
{
	/// <summary>
	/// One publisher of the exceptionManagement configuration section: the publisher's type and
	/// assembly, whether it is on, the format it takes, the exception types it includes or
	/// excludes, and its other attributes, which are handed to the publisher as its settings.
	/// </summary>
	public class PublisherSettings
	{
		PublisherMode mode = PublisherMode.On;
		PublisherFormat exceptionFormat = PublisherFormat.Exception;
		string assemblyName;
		string typeName;
		string includeTypes;
		string excludeTypes;
		NameValueCollection otherAttributes = new NameValueCollection();

		public PublisherMode Mode { get { return mode; } set { mode = value; } }
		public PublisherFormat ExceptionFormat { get { return exceptionFormat; } set { exceptionFormat = value; } }
		public string AssemblyName { get { return assemblyName; } set { assemblyName = value; } }
		public string TypeName { get { return typeName; } set { typeName = value; } }
		/// <summary>
		/// Comma-separated exception type names, or "*" for all.
		/// </summary>
		public string IncludeTypes { get { return includeTypes; } set { includeTypes = value; } }
		public string ExcludeTypes { get { return excludeTypes; } set { excludeTypes = value; } }
		public NameValueCollection OtherAttributes { get { return otherAttributes; } }

		public void AddOtherAttributes(string name, string value)
		{
			otherAttributes.Add(name, value);
		}

		/// <summary>
		/// True when the publisher takes exceptions of this type: the type (or a base type) is in
		/// the include list, or the list is "*" or empty, and it is not in the exclude list.
		/// </summary>
		public bool IsExceptionFiltered(Type exceptionType)
		{
			if (Matches(excludeTypes, exceptionType))
			{
				return false;
			}
			return string.IsNullOrEmpty(includeTypes) || Matches(includeTypes, exceptionType);
		}

		private static bool Matches(string typeList, Type exceptionType)
		{
			if (string.IsNullOrEmpty(typeList))
			{
				return false;
			}
			foreach (string entry in typeList.Split(','))
			{
				string name = entry.Trim();
				if (name == "*")
				{
					return true;
				}
				for (Type type = exceptionType; type != null; type = type.BaseType)
				{
					if (string.Equals(type.FullName, name, StringComparison.Ordinal) || string.Equals(type.Name, name, StringComparison.Ordinal))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
