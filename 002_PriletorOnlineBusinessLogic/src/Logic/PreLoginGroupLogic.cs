/*
 * Gathers document objects from stored pre-login group configurations. The async method fetches
 * configuration strings through the injected sample-login queries and deserializes each one as
 * SIMC XML. It then flattens the document objects of every sample, and of that sample's assigned
 * analyses, into one list. Strings that are null, empty or not valid SIMC XML are skipped, so they
 * do not fail the whole call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.SIMC.Models;

namespace Priletor.Online.BusinessLogic.Logic
{
    public class PreLoginGroupLogic : IPreLoginGroupLogic
    {
        private readonly ISampleLoginQueries _sampleLoginQueries;
        
        public PreLoginGroupLogic(ISampleLoginQueries sampleLoginQueries)
        {
            _sampleLoginQueries = sampleLoginQueries;
        }

        /// <summary>
        /// Returns an empty list when no configuration yields documents. Results keep configuration
        /// order, then sample order, and a sample's own documents come before those of its assigned
        /// analyses.
        /// </summary>
        public async Task<IEnumerable<DocumentObject>> GetPreLoginGroupConfigurationDocs(ConnectionInfo connectionInfo)
        {
            var documents = new List<DocumentObject>();

            var preloginGroupConfigurationStrings = await _sampleLoginQueries.GetPreLoginGroupConfigurations(connectionInfo);

            foreach (var preloginGroupConfigurationString in preloginGroupConfigurationStrings)
            {
                if (string.IsNullOrEmpty(preloginGroupConfigurationString))
                {
                    continue;
                }

                using (var reader = new System.IO.StringReader(preloginGroupConfigurationString))
                {
                    var serializer = new XmlSerializer(typeof(SIMC.Models.SIMC));
                    SIMC.Models.SIMC simcObject;
                    
                    try
                    {
                        simcObject = (SIMC.Models.SIMC)serializer.Deserialize(reader);
                    }
                    catch
                    {
                        // A string that fails to deserialize is dropped silently, and the loop
                        // carries on with the remaining configurations.
                        continue;
                    }

                    // The null-conditional chain turns a missing SIMC object, SampleGroup or
                    // Samples collection into null instead of throwing, which the check before the
                    // loop handles. The projection is lazy and runs only when it is enumerated
                    // below.
                    var preloginGroupConfigurationDocObjects = simcObject?.SampleGroup?.Samples?.Select(s =>
                    {
                        var docObjects = new List<DocumentObject>();
                        if (s.DocObjects != null && s.DocObjects.Any())
                        {
                            docObjects.AddRange(s.DocObjects);
                        }
                        
                        // Only analyses that are AssignedAnalysis contribute documents, and any
                        // other analysis type is ignored.
                        var assignedAnalysisDocObjects = s.Analyses.Where(x => x is AssignedAnalysis).Cast<AssignedAnalysis>().Select(a => a.DocObjects);
                        if (assignedAnalysisDocObjects == null || !assignedAnalysisDocObjects.Any())
                        {
                            return docObjects;
                        }
                        
                        foreach (var assignedAnalysisDocObject in assignedAnalysisDocObjects)
                        {
                            docObjects.AddRange(assignedAnalysisDocObject);
                        }

                        return docObjects;
                    });

                    if (preloginGroupConfigurationDocObjects != null && preloginGroupConfigurationDocObjects.Any())
                    {
                        foreach (var preloginGroupConfigurationDocObject in preloginGroupConfigurationDocObjects)
                        {
                            // Each sample yields one list, and only lists with at least one
                            // document are appended.
                            if (preloginGroupConfigurationDocObject != null && preloginGroupConfigurationDocObject.Any())
                            {
                                documents.AddRange(preloginGroupConfigurationDocObject);
                            }
                        }
                    }
                }
            }

            return documents;
        }
    }
}
