/*
 * Database helpers: a text rewrite from SQL Server-style @ parameters to Oracle-style :
 * parameters, and a lazily cached TNS_ADMIN lookup in the Windows registry. The two static fields
 * are the only shared state.
 */
using CalroTec.Models;
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;

namespace CalroTec.Utils
{
    internal static class DatabaseUtils
    {
        public const string PARAMETER_PREFIX_MS_SQL = "@";
        public const string PARAMETER_PREFIX_ORACLE = ":";
        private static bool _tnsAdminChecked;
        private static string _tnsAdminPath;

        public static string ConvertToOracle(string mssqlQuery)
        {
            if (string.IsNullOrEmpty(mssqlQuery))
            {
                return mssqlQuery;
            }

            // Each '@ is hidden behind a GUID marker so it survives the global @ to : swap, then
            // restored; "A = @id AND B = '@x'" becomes "A = :id AND B = '@x'", and
            // dbo.GETLOCALDATE() loses its dbo. prefix.
            mssqlQuery = mssqlQuery.Replace("\'@", "{643571B5-8767-4B8E-8D84-F56BAF4B89EC}").Replace("@", ":").Replace("{643571B5-8767-4B8E-8D84-F56BAF4B89EC}", "\'@").Replace("dbo.GETLOCALDATE()", "GETLOCALDATE()");

            return mssqlQuery;
        }

        public static string TnsAdminPath
        {
            get
            {
                // A completed search is cached even when it finds nothing; an exception leaves the
                // flag unset, so the next access searches again.
                if (_tnsAdminChecked)
                {
                    return _tnsAdminPath;
                }

                try
                {
                    _tnsAdminPath = GetTnsAdminPath();

                    _tnsAdminChecked = true;

                    return _tnsAdminPath;
                }
                catch (Exception e)
                {
                    Log.Debug("TNS Admin Path check failed.");
                    Log.Verbose(e.ToString());
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Breadth-first walk of HKLM\SOFTWARE\Oracle: each key's values are checked before its
        /// subkeys are queued, so the shallowest TNS_ADMIN string wins; missing keys open as null
        /// and are skipped.
        /// </summary>
        private static string GetTnsAdminPath()
        {
            var currentLocalMachine = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Oracle");

            var searchKey = "TNS_ADMIN";
            var queue = new LinkedList<RegistryKey>();

            queue.AddLast(currentLocalMachine);

            while (queue.Count > 0)
            {
                currentLocalMachine = queue.First.Value;
                queue.RemoveFirst();

                if (currentLocalMachine == null)
                {
                    continue;
                }

                foreach (var keyName in currentLocalMachine.GetValueNames())
                {
                    if (currentLocalMachine.GetValueKind(keyName) == RegistryValueKind.String && keyName == searchKey)
                    {
                        return (string)currentLocalMachine.GetValue(keyName);
                    }
                }

                foreach (var keyName in currentLocalMachine.GetSubKeyNames())
                {
                    queue.AddLast(currentLocalMachine.OpenSubKey(keyName));
                }
            }

            return string.Empty;
        }
    }
}
