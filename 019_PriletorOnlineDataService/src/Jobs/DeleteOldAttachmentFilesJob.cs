/*
 * Once a day, removes attachment files from three directories whose paths are fetched from the web
 * API, then deletes subdirectories left with no files. Temporary upload and report files go after
 * a day. Files in the permanent area survive only while a pre-login group configuration document
 * in the job's database still points to them by a rooted path. Any HTTP, file-system or database
 * error escapes ExecuteJob, so MonitoredJob records the run as failed.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Jobs;
using Priletor.Online.Data.Service.Properties;
using Priletor.Online.Data.Service.Utils;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace Priletor.Online.Data.Service.Jobs
{
    internal class DeleteOldAttachmentFilesJob : MonitoredJob
    {
        private readonly DatabaseInfo _databaseInfo;

        public DeleteOldAttachmentFilesJob(DatabaseInfo databaseInfo) : base(databaseInfo)
        {
            _databaseInfo = databaseInfo;
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.DeleteOldAttachmentFilesJob;
        protected override int RunInterval => 86400;
        private const string ApiCallForUploadDir = "api/v1/tempDirectory";
        private const string ApiCallForReportsDir = "api/v1/reportsDirectory";
        private const string ApiCallForPermanentDir = "api/v1/permanentDirectory";

        protected override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            string toRemoveBoth;
            string toRemoveReport;
            string toPermanent;

            using (var client = new HttpClient())
            {
                // Each response body is a JSON string, so it is deserialized rather than used raw.
                // A null result skips that area below. The calls block on Result.
                toRemoveBoth = JsonConvert.DeserializeObject<string>(client.GetStringAsync(Settings.Default.PrileTorWebApiUrl + ApiCallForUploadDir).Result);
                toRemoveReport = JsonConvert.DeserializeObject<string>(client.GetStringAsync(Settings.Default.PrileTorWebApiUrl + ApiCallForReportsDir).Result);
                toPermanent = JsonConvert.DeserializeObject<string>(client.GetStringAsync(Settings.Default.PrileTorWebApiUrl + ApiCallForPermanentDir).Result);
            }

            var temporaryDirs = new List<DirectoryInfo>();
            var repostDirs = new List<DirectoryInfo>();

            // Upload area: each immediate subdirectory is cleaned, not the root itself.
            if (!string.IsNullOrEmpty(toRemoveBoth) && Directory.Exists(toRemoveBoth))
            {
                var direcory = new DirectoryInfo(toRemoveBoth);
                temporaryDirs.AddRange(direcory.GetDirectories());
            }

            // Report area: the directory itself is cleaned and may be removed once it is empty.
            if (!string.IsNullOrEmpty(toRemoveReport) && Directory.Exists(toRemoveReport))
            {
                temporaryDirs.Add(new DirectoryInfo(toRemoveReport));
            }

            if (!string.IsNullOrEmpty(toPermanent) && Directory.Exists(toPermanent))
            {
                var direcory = new DirectoryInfo(toPermanent);
                repostDirs.AddRange(direcory.GetDirectories());
            }

            foreach (DirectoryInfo dir in temporaryDirs)
            {
                RemoveOldFiles(dir);
                // Only files are counted. Directory.Delete without the recursive flag throws if
                // the directory still holds subdirectories, and that throw fails the run.
                if (dir.GetFiles().Length == 0)
                {
                    Directory.Delete(dir.FullName);
                }
            }

            var preLoginGroupLogic = NinjectKernel.Get<IPreLoginGroupLogic>();
            var connectionInfo = new ConnectionInfo(_databaseInfo);
            // Documents come only from the database this job was built with. Each path is then
            // rewritten in place, either to a rooted file path or to an empty string that protects
            // nothing.
            var docsPath = preLoginGroupLogic.GetPreLoginGroupConfigurationDocs(connectionInfo).Result.Select(doc => doc.OriginalFileSpecification).ToArray();

            for (var i = 0; i < docsPath.Length; i++)
            {
                var path = docsPath[i];

                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                // A path with exactly one backslash, such as "folder\name.pdf", splits into two
                // parts and is discarded.
                if (path.Split('\\').Length == 2)
                {
                    docsPath[i] = string.Empty;
                    continue;
                }

                // A value containing "SourceType" is treated as a serialized attachment query. A
                // rooted Reference replaces it and a parse failure discards it. A missing or
                // relative Reference falls through to the rooted check on the raw value.
                if (path.Contains("SourceType"))
                {
                    try
                    {
                        var reference = path.DeserializeToAttachmentQueryModel()?.Reference;
                        if (reference != null && Path.IsPathRooted(reference))
                        {
                            docsPath[i] = reference;
                            continue;
                        }
                    }
                    catch
                    {
                        docsPath[i] = string.Empty;
                        continue;
                    }
                }

                // Path.IsPathRooted may throw ArgumentException for paths with invalid characters.
                // Such a path is logged and then discarded like any relative one.
                try
                {
                    if (Path.IsPathRooted(path))
                    {
                        continue;
                    }
                }
                catch (ArgumentException ex)
                {
                    Serilog.Log.Verbose(ex.ToString());
                }

                docsPath[i] = string.Empty;
            }

            foreach (var dir in repostDirs)
            {
                // Matching normalizes the stored path and ignores case when compared with
                // FullName.
                RemoveDeprecatedPermanentFiles(dir, docsPath.Where(p => !string.IsNullOrEmpty(p)));
            }
        }

        /// <summary>
        /// Returns the absolute form of a path for comparison, or the path unchanged when
        /// GetFullPath rejects it.
        /// </summary>
        private static string NormalizePath(string path)
        {
            try
            {
                return Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return path;
            }
        }

        /// <summary>
        /// Deletes files whose local creation time is more than 24 hours before now. At 09:00, a
        /// file created the previous day at 08:59 is deleted and one created at 09:01 is kept.
        /// </summary>
        private static void RemoveOldFiles(DirectoryInfo dir)
        {
            var files = (dir.GetFiles().Select(val => val.FullName)).ToArray();
            foreach (string path in files)
            {
                var file = new FileInfo(path);
                if (file.CreationTime < DateTime.Now.AddDays(-1))
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Deletes every file in dir whose full path matches none of the kept paths, then removes
        /// dir if no files remain. pathes is a lazy query, so it is filtered again and each entry
        /// normalized again for every file.
        /// </summary>
        private static void RemoveDeprecatedPermanentFiles(DirectoryInfo dir, IEnumerable<string> pathes)
        {
            if (dir.Exists)
            {
                var files = dir.GetFiles();
                foreach (var file in files)
                {
                    if (file.Exists && !pathes.Any(p => string.Equals(NormalizePath(p), file.FullName, StringComparison.OrdinalIgnoreCase)))
                    {
                        File.Delete(file.FullName);
                    }
                }

                if (dir.GetFiles().Length == 0)
                {
                    Directory.Delete(dir.FullName);
                }
            }
        }
    }
}
