/*
 * Answers sign-in and setup queries from the App.config "platform" section through PlatformConfig.
 * A user is matched by initials, ignoring case, and by exact password when one is checked; the
 * named database must also exist. The user then gets that database's type, paths and connection
 * string, plus the user id. Domain sign-ins always refuse. Each user's last database and language
 * are kept in static dictionaries shared by every per-call instance. Without a saved choice, the
 * database name is empty and the language is the first configured one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;

namespace LWPlatformServices
{
    /// <summary>
    /// Authentication: the configured databases, registry details, languages and workstation exceptions,
    /// and the configured users. There is no user domain here, so the domain sign-ins refuse.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class AuthenticationService : ILWAuthentication
    {
        private static readonly HashSet<string> workStations = new HashSet<string>();
        private static readonly Dictionary<string, string> lastDatabase = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> lastLanguage = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public void AddWorkStationToList(string workStationName)
        {
            lock (workStations) workStations.Add(workStationName);
        }

        public bool AuthenticateUser(ref LWUser user)
        {
            return Validate(user, true);
        }

        public bool AuthenticateUserWithoutPassword(ref LWUser user)
        {
            return Validate(user, false);
        }

        public bool AuthenticateDomainUser(ref LWUser user)
        {
            user.ValidatedUserData(false, "No user domain is served here", 0, string.Empty);
            return false;
        }

        public bool AuthenticateDomainUserWithoutPassword(ref LWUser user)
        {
            return AuthenticateDomainUser(ref user);
        }

        public bool IsUserExistInUserDomain(string userName)
        {
            return false;
        }

        /// <summary>Checks the initials (and the password) against the configured users and the database against the configured ones.</summary>
        private static bool Validate(LWUser user, bool checkPassword)
        {
            var entry = PlatformConfig.Users.FirstOrDefault(u => string.Equals((string)u.Attribute("initials"), user.UserInitials, StringComparison.OrdinalIgnoreCase));
            var database = PlatformConfig.Database(user.DatabaseName);
            if (entry == null || database == null || (checkPassword && (string)entry.Attribute("password") != user.Password))
            {
                user.ValidatedUserData(false, "Invalid User Name or Password", 0, string.Empty);
                return false;
            }
            user.DatabaseType = database.DatabaseType;
            user.DataPath = database.DataPath;
            user.ExePath = database.ExePath;
            user.ValidatedUserData(true, string.Empty, (int)entry.Attribute("userId"), database.ConnectionString);
            return true;
        }

        public string[] GetDatabaseList()
        {
            return PlatformConfig.Databases.Select(d => d.DatabaseName).ToArray();
        }

        public string[] GetDatabaseListForUser(string userName)
        {
            return GetDatabaseList();
        }

        public string GetHideLanguageFromLWRegistry()
        {
            return ConfigurationManager.AppSettings["HideLanguage"];
        }

        public List<LWLanguage> GetLanguageList()
        {
            return PlatformConfig.Languages;
        }

        public string GetLastSelectedDatabaseName(string userName)
        {
            lock (lastDatabase) return lastDatabase.TryGetValue(userName, out string name) ? name : string.Empty;
        }

        public string GetLastSelectedLanguage(string userName, string databaseName, ref int languageID)
        {
            int id;
            lock (lastLanguage) id = lastLanguage.TryGetValue(userName + "|" + databaseName, out int last) ? last : PlatformConfig.Languages.Select(l => l.LanguageID).FirstOrDefault();
            languageID = id;
            return PlatformConfig.Languages.Where(l => l.LanguageID == id).Select(l => l.LanguageName).FirstOrDefault() ?? string.Empty;
        }

        public void SetSelectedDatabaseAndLanguage(string userName, string databaseName, int languageID)
        {
            lock (lastDatabase) lastDatabase[userName] = databaseName;
            lock (lastLanguage) lastLanguage[userName + "|" + databaseName] = languageID;
        }

        public LWRegistry GetRegistryDetail(string databaseName)
        {
            return PlatformConfig.Database(databaseName);
        }

        public List<LWUserException> GetUserException(string userName)
        {
            return new List<LWUserException>();
        }

        public LWWorkstationException GetWorkstationException(string workStationID)
        {
            return PlatformConfig.WorkstationExceptions.FirstOrDefault(w => string.Equals(w.WorkstationID, workStationID, StringComparison.OrdinalIgnoreCase));
        }

        public List<LWWorkstationException> GetWorkstationExceptionList(string workStationID, string databaseName)
        {
            return PlatformConfig.WorkstationExceptions.Where(w => string.Equals(w.WorkstationID, workStationID, StringComparison.OrdinalIgnoreCase) && string.Equals(w.DatabaseName, databaseName, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
