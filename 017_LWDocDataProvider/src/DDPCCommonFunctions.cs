using System;

namespace LWDocDataProvider
{
    internal static class DDPCCommonFunctions
    {
        public static String GetAssemblyName(String assemblyFullName)
        {
            assemblyFullName = assemblyFullName.Trim();
            String assemblyNameStr = assemblyFullName;
            //get assembly name
            if (assemblyNameStr.Contains(","))
            {
                // Keeps the text before the first comma, so the example gives "Foo"; with no
                // comma, the whole trimmed string is returned.
                assemblyNameStr = assemblyNameStr.Substring(0, assemblyNameStr.IndexOf(",", StringComparison.Ordinal));
            }
            return assemblyNameStr;
        }

        public static String GetAssemblyVersion(String assemblyFullName)
        {
            assemblyFullName = assemblyFullName.Trim();
            String assemblyVersion = assemblyFullName;

            int assemblyVersionIndex = assemblyVersion.IndexOf("Version", StringComparison.Ordinal);
            assemblyVersion = assemblyVersion.Substring(assemblyVersionIndex + ("Version=").Length, assemblyVersion.Length - assemblyVersionIndex - ("Version=").Length);
            int assemblyVersionCommaIndex = assemblyVersion.IndexOf(",", StringComparison.Ordinal);
            assemblyVersion = assemblyVersion.Substring(0, assemblyVersionCommaIndex);
            return assemblyVersion;
        }   
    }
}
