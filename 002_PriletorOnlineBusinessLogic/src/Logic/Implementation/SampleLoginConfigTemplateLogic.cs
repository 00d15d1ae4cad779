/*
 * Builds a sample login configuration model from a template stored as XML. The text is loaded by
 * template name and deserialized into SampleLoginConfigurationTemplate. It is then converted
 * together with the current user's field descriptions and a fixed list of sample statuses.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.SIMC.Models;
using Priletor.Online.BusinessLogic.Converters;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class SampleLoginConfigTemplateLogic : ISampleLoginConfigTemplateLogic
    {
        private readonly IFieldQueries _fieldQueries;
        private readonly ISampleLoginQueries _sampleLoginQueries;

        public SampleLoginConfigTemplateLogic(IFieldQueries fieldQueries, ISampleLoginQueries sampleLoginQueries)
        {
            _fieldQueries = fieldQueries;
            _sampleLoginQueries = sampleLoginQueries;
        }

        public async Task<SampleLoginConfigTemplateModel> GetTemplateByName(string templateName)
        {
            var xml = await _sampleLoginQueries.GetSampleLoginConfiguration(templateName);
            // A null or empty XML text means no such template and is reported as a validation
            // error rather than deserialized.
            if (string.IsNullOrEmpty(xml)) throw new LogicValidationException("Object not found.");
            SampleLoginConfigurationTemplate template;
            using (TextReader reader = new StringReader(xml))
            {
                var deserializer = new XmlSerializer(typeof(SampleLoginConfigurationTemplate));
                // XmlSerializer throws InvalidOperationException when the text does not match the
                // template type.
                template = (SampleLoginConfigurationTemplate) deserializer.Deserialize(reader);
            }
            var fields = await _fieldQueries.GetCurrentUserFieldDescriptions();
            // These five status codes are passed to the converter in this order.
            string[] panelStatuses = {"SAMP_NOT_READY", "SAMP_READY_TO_COLLECT", "SAMP_COLLECTED", "SAMP_IN_TRANSIT", "SAMP_ANALYSIS_PENDING"};
            return template.ToModel(fields, panelStatuses);
        }
    }
}
