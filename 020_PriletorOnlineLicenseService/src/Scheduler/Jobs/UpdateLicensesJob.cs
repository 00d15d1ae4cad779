using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using FluentScheduler;
using Priletor.Online.License.Data;
using LWPlatform;
using Serilog;

namespace Priletor.Online.License.Service.Scheduler.Jobs
{
    public class UpdateLicensesJob : IJob
    {
        public void Execute()
        {
            List<int> licenseValueChanged = new List<int>();

            using (LicenseContext context = new LicenseContext())
            {
                foreach (var license in context.LicenseTypes.ToList())
                {
                    try
                    {
                        int newCount = GetLicensesCount(license.Name);
                        if (newCount != license.CountValue)
                        {
                            Log.Information($"License number changed from {license.CountValue} to {newCount}");
                        }
                        license.CountValue = newCount;
                        license.LastUpdated = DateTime.UtcNow;
                        if (license.Sessions.Count > newCount)
                        {
                            licenseValueChanged.Add(license.Id);
                        }
                        Log.Verbose($"License {license.Name} updated ({license.CountValue} users total)");
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(ex.ToString());
                        Log.Error("Unable to update license info for " + license.Name);

                        if (!license.LastUpdated.HasValue || (DateTime.UtcNow - license.LastUpdated.Value).TotalSeconds > 3600)
                        {
                            license.CountValue = 0;
                        }
                    }
                }
                context.SaveChanges();
            }

            if (licenseValueChanged.Count > 0)
            {
                Log.Verbose("License changed. Logout all users");
                CloseSessions(licenseValueChanged);
            }
        }

        private void CloseSessions(List<int> licenseTypes)
        {
            using (LicenseContext context = new LicenseContext())
            {
                var sessions = context.Sessions.Where(x => licenseTypes.Contains(x.LicenseTypeId)).ToList();
                context.Sessions.RemoveRange(sessions);
                context.SaveChanges();
            }
        }

        #region LWPlatform Methods

        private int GetLicensesCount(string licenseName)
        {
            var location = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
            var assemblyInfo = new FileInfo(location.LocalPath);

            try
            {
                LWPlatform.AppSpec.ReadAppSpec(assemblyInfo.DirectoryName);

                LWLicense.LWSerialInfoEx(LWPlatform.AppSpec.ControlFilePath, true);// Read license information 
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to read license file.");
                Log.Verbose(ex.ToString());
                throw;
            }

            //Get Code Information for specific license
            string expiryDateTime = string.Empty;
            bool isEnable = false;
            int licensesCount = 0;
            LWLicense.getOptCodeInforamtion(licenseName, out expiryDateTime, out isEnable, out licensesCount);

            //Evaluate Result
            if (isEnable == false || (isEnable == true && licensesCount == 0))
            {
                Log.Information($"License file dose not contain licenses of {licenseName} type.");
                return 0;
            }

            //Check and confirm the license of the component expiry date and license file expiry date (both will prevail if exists and valid)

            //Check the license of the component expiry date if exists (enable license)
            if (String.IsNullOrWhiteSpace(expiryDateTime) == false)
            {
                DateTime dTemp = Convert.ToDateTime(expiryDateTime); //Convert the Date Time from string to compare with Min Date Time
                if (dTemp != Convert.ToDateTime(DateTime.MinValue.ToString())) //Check if the Date Time is not empty (Min Date Time)
                {
                    if (dTemp < DateTime.Today)
                    {
                        Log.Information($"License expired (component expiration date).");
                        return 0;
                    }
                    else
                        return licensesCount;
                }
            }

            //Check the license file expiry date if exists
            if (String.IsNullOrWhiteSpace(LogonInfo.CtlExpiryDate) == false)
            {
                DateTime dTemp = Convert.ToDateTime(LogonInfo.CtlExpiryDate); //Convert the Date Time from string to compare with Min Date Time
                if (dTemp != Convert.ToDateTime(DateTime.MinValue.ToString())) //Check if the Date Time is not empty (Min Date Time)
                {
                    if (dTemp < DateTime.Today)
                    {
                        Log.Information($"License expired (general expiration date).");
                        return 0;
                    }
                    else
                        return licensesCount;
                }
            }

            return licensesCount;
        }

        #endregion
    }
}
