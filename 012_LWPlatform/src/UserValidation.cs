/*
 * Authenticates a platform user through remote session and authentication service proxies taken
 * from LogonInfo. AuthenticateUser first fetches the connection string for the user's database
 * into LogonInfo, then stores the workstation on the user. It then picks a check by authentication
 * type: domain ("AD"), local workstation group ("LOCALGROUP") or, for any other value, database
 * credentials. SingleSignOn and IsTimeOut must be set before the call and steer the domain branch.
 * Communication faults trigger a reconnect, and a reconnected authentication proxy makes the whole
 * method run again. Faults that cannot be recovered are logged and yield false.
 */
using System;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;
using System.ServiceModel;

namespace LWPlatform
{
    /// <summary>
    /// This class is used for validating platform user in both windows and database authentication types.
    /// </summary>
    internal class UserValidation
    {
        /// <summary>
        /// Proxies are captured once in the constructor, and the reconnect helpers receive these
        /// same references; no code in this class reassigns the fields afterwards.
        /// </summary>
        private ILWSession theSessionProxy;
        /// <summary>
        /// Represents LWLicense Interface
        /// </summary>
        private ILWLicense theLicenseProxy;
        /// <summary>
        /// Create an instance of ConnectPlatform Service class.
        /// </summary>
        private ConnectPlatformService theConnectPlatformService;
        /// <summary>
        /// Create an instance of LWAuthentication service interface proxy object.
        /// </summary>
        private ILWAuthentication theAuthenticationProxy;

        /// <summary>
        /// When true, the "AD" branch can accept a user without checking a password; the other
        /// branches ignore it.
        /// </summary>
        private bool bSingleSignOn = false;

        public bool SingleSignOn
        {
            get { return bSingleSignOn; }
            set { bSingleSignOn = value; }
        }

        /// <summary>
        /// Read only under SingleSignOn: a timed-out single sign-on session must pass the full
        /// domain check instead of the password-less one.
        /// </summary>
        private bool bIsTimeOut = false;
        public bool IsTimeOut
        {
            get { return bIsTimeOut; }
            set { bIsTimeOut = value; }
        }
        /// <summary>
        /// Initializes a new instance of the UserValidation class.
        /// </summary>
        public UserValidation()
        {
            theSessionProxy = LogonInfo.TheSessionProxy;
            theAuthenticationProxy = LogonInfo.TheAuthenticationProxy;
            theConnectPlatformService = ConnectPlatformService.CreateInstance();
        }

        /// <summary>
        /// Validate a platform user.
        /// </summary>
        /// <param name="theLWUser">Represents user information object.</param>
        /// <param name="strAuthenticationType">Authentication type: "AD", "LOCALGROUP" or database.</param>
        /// <param name="strUserID">Represents unique user ID.</param>
        /// <returns>True if userid/password are correct; Otherwise false.</returns>
        public bool AuthenticateUser(ref LWUser theLWUser, string strAuthenticationType, int strUserID = 0)
        {
            bool bResult = false;
            try
            {
                try
                {
                    // A failure here does not stop authentication. Each catch below tries one
                    // reconnect and one more fetch; if the reconnect fails it only logs, and
                    // LogonInfo.ConnectionString keeps its earlier value. An exception from the
                    // second fetch escapes to the outer catches.
                    LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(theLWUser.DatabaseName);
                }
                catch (FaultException<LWError> faultExcep)//Fault handled for SOAP faults with LWError Detail available
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy)) //Reconnects WCF service
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(theLWUser.DatabaseName);
                    }
                    else
                    {
                        // Only a fault that carries an LWError detail is logged to the database,
                        // using the service's own application, assembly, class and method names;
                        // without a detail nothing is recorded.
                        LWError theLWError = faultExcep.Detail;
                        if (theLWError != null)
                        {
                            LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString(), theLWError.ApplicationName, theLWError.AssemblyName, theLWError.AssemblyVersion, theLWError.ClassName, "Method:" + theLWError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException faultExcep)//Fault handled for SOAP faults with no LWError Detail available(thrown at wcf service host level)
                {
                    // This catch sees only faults without an LWError detail, because
                    // FaultException<LWError> derives from FaultException and is caught above.
                    // Both derive from CommunicationException, as does
                    // CommunicationObjectFaultedException, so the broader types must stay below
                    // the narrower ones for the code to compile.
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy)) //Reconnects WCF service
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(theLWUser.DatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(faultExcep, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString(), "LogonForm", "Method:AuthenticateUser, ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException comFaultExcep)//Communication faulted exception, for dead wcf scenarios - May occur if the service is stopped
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy)) //Reconnects WCF service
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(theLWUser.DatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(comFaultExcep, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString(), "LogonForm", "Method:AuthenticateUser, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException comException) //Communication exception (TCP exception), for dead wcf host scenarios
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy)) //Reconects WCF service
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(theLWUser.DatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(comException, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString(), "LogonForm", "Method:AuthenticateUser, ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }
                catch (Exception exception)
                {
                    // Errors outside the WCF types skip the reconnect and go to the file log only.
                    LWErrorHandler.LogErrorToFile(exception, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
                }
                // Set even when the connection string fetch failed, so DataBaseProperties always
                // carries the requested database name.
                DataBaseProperties.DataBase = theLWUser.DatabaseName;

                //Set user WorkStation
                string[] strWorkstations = LWSessionManagement.WorkStationID.Split('|');
                string strUWorkstation = string.Empty;
                if (strWorkstations.Length > 0)
                {
                    // WorkStationID may hold several values separated by '|'. Only the first is
                    // stored on the user, so "PC7|X" gives "PC7", and a value with no '|' is used
                    // whole.
                    strUWorkstation = strWorkstations[0];
                }
                else
                {
                    strUWorkstation = LWSessionManagement.WorkStationID;
                }

                theLWUser.WorkstationID = strUWorkstation;

                if (strAuthenticationType == "AD")
                {
                    if (SingleSignOn)
                    {
                        // Domain checks look the user up by LDAPUserID, so an empty one falls back
                        // to UserInitials; the "LOCALGROUP" branch applies the same default.
                        if (string.IsNullOrEmpty(theLWUser.LDAPUserID))
                        {
                            theLWUser.LDAPUserID = theLWUser.UserInitials;
                        }
                        // Under single sign-on the password-less service check is used unless the
                        // session timed out, in which case the full domain check is required
                        // again.
                        if (IsTimeOut)
                        {
                            if (theAuthenticationProxy.AuthenticateDomainUser(ref theLWUser))
                            {
                                bResult = true;
                            }
                        }
                        else
                        {
                            if (theAuthenticationProxy.AuthenticateUserWithoutPassword(ref theLWUser))
                            {
                                bResult = true;
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(theLWUser.LDAPUserID))
                        {
                            theLWUser.LDAPUserID = theLWUser.UserInitials;
                        }
                        // Without single sign-on, every "AD" logon goes through the full domain
                        // check.
                        if (theAuthenticationProxy.AuthenticateDomainUser(ref theLWUser))
                        {
                            bResult = true;
                        }
                    }

                }
                else if (strAuthenticationType == "LOCALGROUP")
                {
                    if (string.IsNullOrEmpty(theLWUser.LDAPUserID))
                    {
                        theLWUser.LDAPUserID = theLWUser.UserInitials;
                    }

                    // Both checks must pass. First comes the local workstation account check with
                    // LDAPUserID and Password, and the password-less service check runs only if
                    // that first check succeeds.
                    using (Authentication userAuthentication = new Authentication())
                    {

                        if (userAuthentication.AuthenticateWorkstationUser(theLWUser.LDAPUserID, theLWUser.Password))
                        {
                            if (theAuthenticationProxy.AuthenticateUserWithoutPassword(ref theLWUser))
                            {
                                bResult = true;
                            }
                        }
                    }
                }
                else
                {
                    // Any type other than exactly "AD" or "LOCALGROUP", including null or "ad", is
                    // treated as database authentication. A null password becomes an empty string
                    // so the service always receives a string.
                    if (string.IsNullOrEmpty(theLWUser.Password))
                    {
                        theLWUser.Password = "";
                    }
                    // The user is passed by ref, so the service can hand back an updated object
                    // whose UserID is read after the branches.
                    if (theAuthenticationProxy.AuthenticateUser(ref theLWUser))
                    {
                        bResult = true;
                    }
                }

                strUserID = theLWUser.UserID;
                return bResult;
            }
            catch (FaultException<LWError> faultExcep)//Fault handled for SOAP faults with LWError Detail available
            {
                // A reconnected authentication proxy leads to a full re-entry with the same user
                // object, which repeats the connection string fetch, the workstation step and the
                // chosen check. strUserID reverts to its default of 0 in that call.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy)) //Reconnects WCF service
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
                else
                {
                    // As in the session handling above, only faults with a detail are logged, here
                    // tagged ServiceName:Authentication.
                    LWError theLWError = faultExcep.Detail;
                    if (theLWError != null)
                    {
                        LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString(), theLWError.ApplicationName, theLWError.AssemblyName, theLWError.AssemblyVersion, theLWError.ClassName, "Method:" + theLWError.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException faultExcep) //Fault handled for SOAP faults with no LWError Detail available(thrown at wcf service host level)
            {
                // A detail-less fault that cannot be recovered is not logged and falls through to
                // the false result.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy)) //Reconects WCF service
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }

            }
            catch (CommunicationObjectFaultedException comFaultExcep) //Communication faulted exception, for dead wcf scenarios - May occur if the service is stopped
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy)) //Reconects WCF service
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
                else
                {
                    Authentication.LogError(comFaultExcep, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString(), "LogonForm", "Method:AuthenticateUser, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException comException) //Communication exception (TCP exception), for dead wcf host scenarios
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy)) //Reconects WCF service
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
                else
                {
                    Authentication.LogError(comException, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString(), "LogonForm", "Method:AuthenticateUser, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception exception)
            {
                // Errors outside the WCF types are logged to file and end in failure. For example,
                // a null WorkStationID fails at Split and ends here.
                LWErrorHandler.LogErrorToFile(exception, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
            }
            // Every path that reaches this point, whether it logged or not, reports authentication
            // as failed.
            strUserID = 0;
            return false;
        }
    }
}
