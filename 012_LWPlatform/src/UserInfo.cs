using System;

namespace LWPlatform
{
    /// <summary>
    /// User Information class which holds encrypted database credentials.
    /// </summary>
    internal class UserInfo : IDisposable
    {
        #region Private Data Members

        /// <summary>
        /// Stores the encrypted Password.
        /// </summary>
        private string dbPassword;
        /// <summary>
        /// Stores the encrypted UserName.
        /// </summary>
        private string dbUserName;
        private string dbSysMgrPwd;
        #endregion

        #region Dispose

        protected virtual void Dispose(bool managedResource)
        {
            // Perform resource cleanup.
            if (managedResource)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Releases all resources used by this instance of UserInfo.
        /// </summary>
        public void Dispose()
        {
            // Dispose of resources held by this instance.
            Dispose(true);
        }

        #endregion

        #region Public Event Registration

        /// <summary>
        /// Called when DBUserName is Obtained.
        /// When DBUserName get property is called this event is fired.
        /// </summary>
        public event EventHandler<DecryptEventArgs> DecryptUserName;

        /// <summary>
        /// Called When DBPassword is obtained.
        /// When DBPassword get property is called this event is fired.
        /// </summary>
        public event EventHandler<DecryptEventArgs> DecryptPassword;

        public event EventHandler<DecryptEventArgs> DecryptSysMgrPwd;

        #endregion

        #region Public Properties

        /// <summary>
        /// Database User Name.
        /// </summary>
        public string DBUserName
        {
            get
            {
                DecryptEventArgs usnDecrypt = null;
                try
                {
                    // Event is raised and Variable MUST BE updated.
                    usnDecrypt = new DecryptEventArgs();
                    usnDecrypt.Value = dbUserName;

                    if (DecryptUserName != null)
                    {
                        DecryptUserName(this, usnDecrypt);
                    }
                    return usnDecrypt.Value;
                }
                catch (Exception eX)
                {
                    LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
                    return "";
                }
                finally
                {
                    if (usnDecrypt != null)
                    {
                        usnDecrypt.Dispose();
                        usnDecrypt = null;
                    }
                }
            }

            set
            {
                dbUserName = value;
            }
        }


        /// <summary>
        /// Password to obtain database connection.
        /// </summary>
        public string DBPassword
        {
            get
            {
                DecryptEventArgs pwdDecrypt = null;
                try
                {
                    // Event is raised and Variable MUST BE updated.
                    pwdDecrypt = new DecryptEventArgs();
                    if (dbPassword == null)
                        pwdDecrypt.Value = "";
                    else
                        pwdDecrypt.Value = dbPassword;
                    if (DecryptPassword != null)
                    {
                        DecryptPassword(this, pwdDecrypt);
                    }
                    return pwdDecrypt.Value;
                }
                catch (Exception eX)
                {
                    LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
                    return "";
                }
                finally
                {
                    if (pwdDecrypt != null)
                    {
                        pwdDecrypt.Dispose();
                        pwdDecrypt = null;
                    }
                }
            }
            set
            {
                dbPassword = value;
            }

        }

        public string DBSysMgrpwd
        {
            get
            {
                DecryptEventArgs pwdDecrypt = null;
                try
                {
                    // Event is raised and Variable MUST BE updated.
                    pwdDecrypt = new DecryptEventArgs();
                    if (dbSysMgrPwd == null)
                        pwdDecrypt.Value = "";
                    else
                        pwdDecrypt.Value = dbSysMgrPwd;
                    if (DecryptSysMgrPwd != null)
                    {
                        DecryptSysMgrPwd(this, pwdDecrypt);
                    }
                    return pwdDecrypt.Value;
                }
                catch (Exception eX)
                {
                    LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
                    return "";
                }
                finally
                {
                    if (pwdDecrypt != null)
                    {
                        pwdDecrypt.Dispose();
                        pwdDecrypt = null;
                    }
                }
            }
            set
            {
                dbSysMgrPwd = value;
            }
        }

        #endregion
    }
}
