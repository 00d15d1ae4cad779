/*
 * Decides at logon whether this workstation may start a session under the current license, and
 * keeps what it finds in LogonInfo. CheckLicense warns of a near expiry and settles the allowed
 * session modes in the lstMode field. It then checks the requested mode against those modes, reads
 * site and floating totals and counts in use from the license service, and picks a pool before
 * LWLicense gives the final result code. CheckLicenseWhenSessionAlreadyRunning skips the mode and
 * pool steps and takes the site from GetUserSite. Each method shares theSessionProxy and
 * theLicenseProxy, and on a communication fault it reconnects and retries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;
using System.Reflection;

using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;

namespace LWPlatform
{
    public partial class LogonForm : Form
    {
        #region User defined Functions

        /// <summary>
        /// Method to check if there are any more licenses available
        /// </summary>
        private bool CheckLicense(string strLogonUser, string strDatabaseName)
        {
            // Starts true, so logon is allowed unless a branch below sets it to false or returns
            // false early.
            bool boolRetVal = true;
            string strMessage = string.Empty;
            // Stays -1 unless a pool branch sets it. -1 matches no case in the final switch, so
            // the result stays true.
            int intRetVal = -1;
            // Upper-casing the whole path lets the later search for ".EXE" match however the file
            // name is cased.
            string strAppName = Application.ExecutablePath.ToUpper();
            int iSiteLicensesUsed = 0;
            int iFloatingLicensesUsed = 0;
            string strLicenseRequired = string.Empty;

            try
            {
                // The expiry warning is shown only when this workstation has no running session
                // and LogonInfo.IsLogonForm is set. IsSessionRunning also fills theLWUser through
                // its out parameter.
                if (!theSessionProxy.IsSessionRunning(LWSessionManagement.WorkStationID, out theLWUser) && LogonInfo.IsLogonForm)
                {
                    // CtlExpiryDate is read with the current culture. A string DateTime.Parse
                    // cannot read throws FormatException, which none of the communication catches
                    // handle, so the final catch rethrows it.
                    DateTime lwExpDate = DateTime.Parse(LogonInfo.CtlExpiryDate);
                    // Subtracting date parts only ignores the time of day, so an expiry seven
                    // calendar days after today gives 7 at any hour of logon.
                    int expiresInDays = (int)(lwExpDate.Date - DateTime.Now.Date).TotalDays;
                    // The warning appears only on exactly these counts. Zero, negative or any
                    // other count shows nothing here.
                    if (expiresInDays == 30 || expiresInDays == 15 || expiresInDays == 7 || expiresInDays == 3 || expiresInDays == 1)
                    {
                        strMessage = Localize.GetLocalText(0, "Your PRILETOR license is about to expire in " + expiresInDays + " day(s). Please contact support@vendor.example to renew it.");
                        MessageBox.Show(this, strMessage, Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "License"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }

                SetUserSiteDetails(strLogonUser, strDatabaseName);

                // lstMode is a form field. It is filled here only when empty, so any modes placed
                // in it before this call are kept and used as they are.
                if (lstMode.Count == 0)
                {
                    // With no session running on this workstation, Full is the single allowed
                    // mode.
                    if (!theSessionProxy.IsWorkstationSessionRunning(LWSessionManagement.WorkStationID))
                    {
                        // modeDictionary maps a key to an enum member name, which Enum.Parse turns
                        // into SessionType. A missing key throws KeyNotFoundException, and a name
                        // with no matching member throws ArgumentException.
                        lstMode.Add((SessionType)Enum.Parse(typeof(SessionType), modeDictionary["FULL"]));
                    }
                    else
                    {
                        // With a workstation session running, the allowed mode follows
                        // LogonInfo.Session_Type, and any value outside these four falls back to
                        // Full.
                        switch (LogonInfo.Session_Type)
                        {
                            case SessionType.ReadOnly:
                                {
                                    lstMode.Add((SessionType)Enum.Parse(typeof(SessionType), modeDictionary["READ ONLY"]));
                                }
                                break;
                            case SessionType.Login:
                                {
                                    lstMode.Add((SessionType)Enum.Parse(typeof(SessionType), modeDictionary["LOGIN"]));
                                }
                                break;
                            case SessionType.Full:
                                {
                                    lstMode.Add((SessionType)Enum.Parse(typeof(SessionType), modeDictionary["FULL"]));
                                }
                                break;
                            case SessionType.Automation:
                                {
                                    lstMode.Add((SessionType)Enum.Parse(typeof(SessionType), modeDictionary["AUTOMATION"]));
                                }
                                break;
                            default:
                                {
                                    lstMode.Add((SessionType)Enum.Parse(typeof(SessionType), modeDictionary["FULL"]));
                                }
                                break;
                        }
                    }
                }

                // strMode is reassigned for each entry, so a mode matching no case below repeats
                // the previous label.
                string strMode = string.Empty;
                SessionType combinedMode = SessionType.None;
                foreach (SessionType enumSession in lstMode)
                {
                    // OR-ing every listed mode builds one flag set that the requested mode is
                    // tested against further down.
                    combinedMode |= enumSession;

                    switch (enumSession)
                    {
                        case SessionType.ReadOnly:
                            strMode = "Read Only";
                            break;
                        case SessionType.Login:
                            strMode = "Login";
                            break;
                        case SessionType.Full:
                            strMode = "Full";
                            break;
                        case SessionType.Automation:
                            strMode = "Automation";
                            break;
                    }

                    // Each label gets a trailing slash; ReadOnly followed by Login yields "Read
                    // Only/Login/".
                    strLicenseRequired = strLicenseRequired + strMode + "/";
                }

                // Cutting at the last slash drops the trailing one, so "Read Only/Login/" becomes
                // "Read Only/Login". lstMode is never empty at this point, so a slash is always
                // present.
                strLicenseRequired = strLicenseRequired.Substring(0, strLicenseRequired.LastIndexOf("/"));

                // Adds the localized suffix, giving for example "Read Only/Login license required"
                // as the message text.
                strLicenseRequired = strLicenseRequired + " " + Localize.GetLocalText(0, "license required");

                // A request for Full skips this mode check and goes straight on to the site
                // configuration.
                if (LogonInfo.Session_Type != SessionType.Full)
                {
                    // ANDing keeps only the requested bits that are also in combinedMode. If any
                    // are missing, the mode is not licensed. For example, a request for Automation
                    // against ReadOnly|Login gives a different value, so the message is shown,
                    // logged as INFO and false is returned before any count is read.
                    if ((combinedMode & LogonInfo.Session_Type) != LogonInfo.Session_Type)
                    {
                        MessageBox.Show(this, strLicenseRequired, Localize.GetLocalText(0, "PRILETOR"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR") + "-" + strLicenseRequired, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        return false;
                    }
                }

                // A user with no site configuration for this database gets a default one before
                // the license totals are read.
                if (!IsUserSiteConfigExist(strLogonUser, strDatabaseName))
                {
                    AddDefaultSiteConfiguration(strDatabaseName);
                }

                // read the session license
                LogonInfo.TotalSiteLicense = GetUserSiteLicense(strLogonUser, strDatabaseName, LogonInfo.UserSite);
                // read the floating session license
                LogonInfo.TotalFloatingLicense = GetUserSiteLicense(strLogonUser, strDatabaseName, "FLOATING");

                // The license proxy is created on first use and kept in the field for later calls.
                if (theLicenseProxy == null)
                {
                    // return the license proxy
                    theConnectPlatformService.ConnectLicenseService(out theLicenseProxy);
                }

                // Counts sessions already allocated on the user's site for the requested mode. If
                // a call fails, the count stays 0 unless a retry succeeds. FaultException<LWError>
                // must come before FaultException, and CommunicationObjectFaultedException before
                // CommunicationException, because each first type derives from the second.
                try
                {
                    iSiteLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserSite);
                }
                catch (FaultException<LWError> fex)
                {
                    // The fault detail is cast and null-checked before logging. This branch logs
                    // to the database and does not reconnect or retry.
                    LWError theLWError = fex.Detail as LWError;

                    if (theLWError != null)
                    {
                        LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName, theLWError.AssemblyName, theLWError.AssemblyVersion, theLWError.ClassName, "Method:" + theLWError.MethodName + ", ServiceName:License, ExceptionType:FaultException<LWError>");
                    }
                }
                catch (FaultException faultEx)
                {
                    // When the faulted proxy can be reconnected, the same count is asked once
                    // more. Otherwise the fault is logged and the count stays 0.
                    if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                    {
                        iSiteLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserSite);
                    }
                    else
                    {
                        Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:License, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException communicationObjectFaultedEx)
                {
                    // Same pattern: one retry after a successful reconnect, otherwise log and keep
                    // 0.
                    if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                    {
                        iSiteLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserSite);
                    }
                    else
                    {
                        Authentication.LogError(communicationObjectFaultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:License, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException communicationEx)
                {
                    // Any other communication error from the count call follows the same pattern
                    // of one retry or a log entry.
                    if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                    {
                        iSiteLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserSite);
                    }
                    else
                    {
                        Authentication.LogError(communicationEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:License, ExceptionType:CommunicationException");
                    }
                }

                // Counts sessions allocated from the shared FLOATING pool. Unlike the site count
                // above, an LWError fault here also tries a reconnect and retry before logging.
                try
                {
                    iFloatingLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), "FLOATING");
                }
                catch (FaultException<LWError> fex)
                {
                    // The retry runs only when ReConnectedLicenseServiceIfFaulted reports success;
                    // otherwise the fault detail is logged below.
                    if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                    {
                        iFloatingLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), "FLOATING");
                    }
                    else
                    {
                        LWError theLWError = fex.Detail as LWError;
                        if (theLWError != null)
                        {
                            LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName, theLWError.AssemblyName, theLWError.AssemblyVersion, theLWError.ClassName, "Method:" + theLWError.MethodName + ", ServiceName:License, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException faultEx)
                {
                    if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                    {
                        iFloatingLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), "FLOATING");
                    }
                    else
                    {
                        Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:License, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException communicationObjectFaultedEx)
                {
                    if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                    {
                        iFloatingLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), "FLOATING");
                    }
                    else
                    {
                        Authentication.LogError(communicationObjectFaultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:License, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException communicationEx)
                {
                    if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                    {
                        iFloatingLicensesUsed = theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, strDatabaseName, LogonInfo.Session_Type.ToString(), "FLOATING");
                    }
                    else
                    {
                        Authentication.LogError(communicationEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:License, ExceptionType:CommunicationException");
                    }
                }

                // Strips the folder, so "C:\APPS\TOOL.EXE" becomes "TOOL.EXE". With no backslash,
                // LastIndexOf gives -1, the start index becomes 0 and the whole string is kept.
                strAppName = strAppName.Substring(strAppName.LastIndexOf("\\") + 1);
                // Removes everything from the last ".EXE" onward, so "TOOL.EXE" becomes "TOOL". A
                // path without ".EXE" passes -1 to Remove, which throws
                // ArgumentOutOfRangeException.
                strAppName = strAppName.Remove(strAppName.LastIndexOf(".EXE"));

                // The site pool is tried first and the floating pool only when the site is full.
                // For example, with site total 5 and 5 used, and floating total 2 and 1 used, the
                // floating branch is taken.
                if (iSiteLicensesUsed < LogonInfo.TotalSiteLicense)
                {
                    LogonInfo.SessionConsumedBySite = LogonInfo.UserSite;
                    intRetVal = LWLicense.CheckApplicationLicense(strAppName, strDatabaseName, strOptionCode);
                }
                else if (iFloatingLicensesUsed < LogonInfo.TotalFloatingLicense)
                {
                    // Records which pool this session draws on, so later code can tell a floating
                    // slot from a site slot.
                    LogonInfo.SessionConsumedBySite = "FLOATING";
                    intRetVal = LWLicense.CheckApplicationLicense(strAppName, strDatabaseName, strOptionCode);
                }
                else if (!string.IsNullOrEmpty(LogonInfo.UserSite) && !theSessionProxy.IsSessionRunning(LWSessionManagement.WorkStationID, out theLWUser))
                {
                    // Both pools are full here. Code 5 is set only when the user has a site and no
                    // session is running on this workstation. Otherwise intRetVal stays -1 and the
                    // logon is let through.
                    intRetVal = 5;
                }

                // Covers the paths where no branch set it, or where the user site was empty, by
                // naming the floating pool.
                if (string.IsNullOrWhiteSpace(LogonInfo.SessionConsumedBySite))
                {
                    LogonInfo.SessionConsumedBySite = "FLOATING";
                }

                // Codes 0 to 5 each show a message, log it to file as INFO and set false. Codes 3
                // and 4 add strOptionCode to the message, and 3 to 5 log under the application
                // title. Any other value, including -1, keeps true.
                switch (intRetVal)
                {
                    case 0:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License not available"), Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "License"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR") + "-" + Localize.GetLocalText(0, "License not available"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;
                    case 1:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License has expired"), Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "License"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR") + "-" + Localize.GetLocalText(0, "License has expired"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;
                    case 2:
                        MessageBox.Show(this, Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "License"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR") + "-" + Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;
                    case 3:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License not available") + ": " + strOptionCode, Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "License"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR application") + "-" + Localize.GetLocalText(0, "License not available"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;
                    case 4:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License has expired") + ": " + strOptionCode, Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "License"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR application") + "-" + Localize.GetLocalText(0, "License has expired"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;
                    case 5:
                        MessageBox.Show(this, Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "License"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR application") + "-" + Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;
                }
            }
            catch (FaultException<LWError> lwEx)
            {
                // A fault from the session service is logged to the database without a retry, and
                // boolRetVal keeps whatever value it held.
                LWError theLWError = lwEx.Detail as LWError;
                if (theLWError != null)
                {
                    LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName, theLWError.AssemblyName, theLWError.AssemblyVersion, theLWError.ClassName, "Method:" + theLWError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException faultEx)
            {
                //Reconnect the proxy and retry
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    // After a reconnect, the whole check reruns from the start and its result
                    // replaces this one. lstMode is no longer empty on the rerun, so the modes
                    // found now are kept.
                    boolRetVal = CheckLicense(strLogonUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException communicationObjectFaultedEx)
            {
                //Reconnect the proxy and retry
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    // Same full rerun when the session channel itself was faulted and could be
                    // reconnected.
                    boolRetVal = CheckLicense(strLogonUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(communicationObjectFaultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException communicationEx)
            {
                // Also covers transport errors of the session service not caught by the narrower
                // types above.
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    boolRetVal = CheckLicense(strLogonUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(communicationEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:CheckLicense, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch
            {
                // Any other exception goes to the caller unchanged, keeping its stack trace.
                throw;
            }

            return boolRetVal;
        }

        /// <summary>
        /// Licenses a logon when a session already runs. There is no expiry warning, mode check or
        /// pool counting; the site comes from the license service's site table and LWLicense gives
        /// the result code.
        /// </summary>
        private bool CheckLicenseWhenSessionAlreadyRunning(string logonUser, string databaseName)
        {
            bool boolRetVal = true;

            try
            {
                string strAppName = Application.ExecutablePath.ToUpper();
                SetUserSiteDetails(logonUser, databaseName);
                // Drops the folder part of the upper-cased executable path, so "C:\APPS\TOOL.EXE"
                // becomes "TOOL.EXE".
                string RightFolderStripped = strAppName.Substring(strAppName.LastIndexOf("\\") + 1);
                // Drops the extension, giving "TOOL". A path with no ".EXE" makes Remove throw
                // ArgumentOutOfRangeException.
                string strApplNameToLogLicense = RightFolderStripped.Remove(RightFolderStripped.LastIndexOf(".EXE"));

                // GetUserSite returns FLOATING when no row matches or when a logged service error
                // occurs, so this is set before the license call either way.
                LogonInfo.SessionConsumedBySite = GetUserSite(logonUser, databaseName);
                // Always called here, whereas CheckLicense calls it only when a pool still has a
                // free slot.
                int intRetVal = LWLicense.CheckApplicationLicense(strApplNameToLogLicense, databaseName, strOptionCode);

                // An empty Site value from the table becomes FLOATING here, the same fallback
                // CheckLicense uses.
                if (string.IsNullOrWhiteSpace(LogonInfo.SessionConsumedBySite))
                {
                    LogonInfo.SessionConsumedBySite = "FLOATING";
                }

                // Same code meanings as in CheckLicense, but the message captions differ: the
                // plain title for codes 0 to 2 and the application title for 3 to 5. The file log
                // still names CheckLicense as the method.
                switch (intRetVal)
                {
                    case 0:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License not available"), Localize.GetLocalText(0, "PRILETOR"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR") + "-" + Localize.GetLocalText(0, "License not available"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;

                    case 1:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License has expired"), Localize.GetLocalText(0, "PRILETOR"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR") + "-" + Localize.GetLocalText(0, "License has expired"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;

                    case 2:
                        MessageBox.Show(this, Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Localize.GetLocalText(0, "PRILETOR"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR") + "-" + Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;

                    case 3:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License not available") + ": " + strOptionCode, Localize.GetLocalText(0, "PRILETOR application"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR application") + "-" + Localize.GetLocalText(0, "License not available"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;

                    case 4:
                        MessageBox.Show(this, Localize.GetLocalText(0, "License has expired") + ": " + strOptionCode, Localize.GetLocalText(0, "PRILETOR application"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR application") + "-" + Localize.GetLocalText(0, "License has expired"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;

                    case 5:
                        MessageBox.Show(this, Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Localize.GetLocalText(0, "PRILETOR application"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "PRILETOR application") + "-" + Localize.GetLocalText(0, "The maximum number of licenses are currently in use"), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.INFO.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "CheckLicense");
                        boolRetVal = false;
                        break;
                }
            }
            catch
            {
                // Service errors inside GetUserSite are handled there. Anything thrown by
                // SetUserSiteDetails or LWLicense reaches the caller unchanged.
                throw;
            }

            return boolRetVal;
        }

        /// <summary>
        /// Returns the Site value stored for this workstation name and database in the license
        /// service's site table. FLOATING is the fallback when no row matches or a service error is
        /// only logged.
        /// </summary>
        private string GetUserSite(string logonUser, string databaseName)
        {
            string userSite = "FLOATING";

            try
            {
                // Reconnects when the proxy is missing, Faulted or Closed. A proxy in any other
                // state, such as Opening, is used as it is.
                if (theLicenseProxy == null || (theLicenseProxy != null && (((ICommunicationObject)theLicenseProxy).State == CommunicationState.Faulted || ((ICommunicationObject)theLicenseProxy).State == CommunicationState.Closed)))
                {
                    // return the license proxy
                    theConnectPlatformService.ConnectLicenseService(out theLicenseProxy);
                }

                // Doubling single quotes escapes them inside the DataTable.Select filter literal,
                // so A'B becomes 'A''B'; null values become empty strings. The filter matches on
                // LogonInfo.WorkStationName rather than on logonUser.
                DataRow[] dr = theLicenseProxy.GetSiteInfoTable().Select("WorkStationID = '" + (LogonInfo.WorkStationName ?? string.Empty).Replace("'", "''") + "' AND DatabaseName = '" + (databaseName ?? string.Empty).Replace("'", "''") + "'");

                if (dr != null && dr.Length > 0)
                {
                    // Only the first matching row is read. A DBNull Site converts to an empty
                    // string, which callers replace with FLOATING.
                    userSite = Convert.ToString(dr[0]["Site"]);
                }
            }
            catch (FaultException<LWError> lwEx)
            {
                // The detail is logged to the database with no retry, so the FLOATING default is
                // returned.
                LWError theLWError = lwEx.Detail as LWError;
                if (theLWError != null)
                {
                    LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName, theLWError.AssemblyName, theLWError.AssemblyVersion, theLWError.ClassName, "Method:" + theLWError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException faultEx)
            {
                //Reconnect the proxy and retry
                if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                {
                    // After a reconnect the lookup runs again, and its result replaces the
                    // default.
                    userSite = GetUserSite(logonUser, databaseName);
                }
                else
                {
                    Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:GetUserSite, ServiceName:License, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException communicationObjectFaultedEx)
            {
                //Reconnect the proxy and retry
                if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                {
                    // Same rerun when the channel was faulted and could be reconnected.
                    userSite = GetUserSite(logonUser, databaseName);
                }
                else
                {
                    Authentication.LogError(communicationObjectFaultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:GetUserSite, ServiceName:License, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException communicationEx)
            {
                if (theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                {
                    // Other communication errors also get one rerun after a successful reconnect,
                    // otherwise a log entry.
                    userSite = GetUserSite(logonUser, databaseName);
                }
                else
                {
                    Authentication.LogError(communicationEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:GetUserSite, ServiceName:License, ExceptionType:CommunicationException");
                }
            }
            catch
            {
                throw;
            }

            return userSite;
        }

        /// <summary>
        /// Method to Initialize the Timer
        /// </summary>
        private void InitializeTimer()
        {
            //Make it 20 seconds.
            timer = new Timer();
            // 20000 milliseconds gives a tick every 20 seconds.
            timer.Interval = 20000;
            // This is the Windows Forms timer, so timer_Tick runs on the UI thread through the
            // message loop.
            timer.Tick += new EventHandler(timer_Tick);
            // Enabling starts the timer at once; the first tick comes one full interval later.
            timer.Enabled = true;
        }
        #endregion
    }
}
