/*
 * Converts replicate records between a model whose Configuration is a typed object tree and a raw
 * form whose Configuration is an XML string. Reading parses the XML with XDocument and walks root
 * attributes, the Replicates list, then the ProcessingInformation block (Output,
 * SelectedReplicates, GraphConfigurations with Series and ErrorBarSettings, StandardCalculations).
 * Writing builds the same element names in the same nesting. Both directions take a
 * timeZoneInMinutes offset for each replicate Date: reading subtracts it and marks the result UTC,
 * writing adds it back and marks it Unspecified.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Extensions;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Priletor.Online.DirectQuery.Converters
{
    public static class ReplicateConverter
    {
        /// <summary>
        /// Scalar fields are copied as they are; only Configuration is transformed, so a malformed
        /// Configuration string makes the whole conversion throw.
        /// </summary>
        public static ReplicateDataModel ConvertToModel(this ReplicateDataRawModel raw, int timeZoneInMinutes)
        {
            return new ReplicateDataModel
            {
                AnalysisCode = raw.AnalysisCode,
                Analyte = raw.Analyte,
                CreatedBy = raw.CreatedBy,
                CreatedDate = raw.CreatedDate,
                ModifiedBy = raw.ModifiedBy,
                ModifiedDate = raw.ModifiedDate,
                SampleId = raw.SampleId,
                Hsec = raw.Hsec,
                Configuration = GetReplicateInformationFromXml(raw.Configuration, timeZoneInMinutes)
            };
        }

        /// <summary>
        /// Root attribute names come from nameof, so renaming a ReplicateInformationModel property
        /// changes the XML name it reads; SampNo is the one root attribute with a fixed name. The
        /// root element's own name is never checked.
        /// </summary>
        private static ReplicateInformationModel GetReplicateInformationFromXml(string xml, int timeZoneInMinutes)
        {
            var replicateInformation = new ReplicateInformationModel();

            try
            {
                var document = XDocument.Parse(xml);

                // A missing attribute makes Attribute return null, and the resulting
                // NullReferenceException is turned into an ArgumentException by the handlers at
                // the end.
                replicateInformation.SampleId = document.Root.Attribute("SampNo").Value;
                replicateInformation.LocationCode = document.Root.Attribute(nameof(ReplicateInformationModel.LocationCode)).Value;
                replicateInformation.AnalysisCode = document.Root.Attribute(nameof(ReplicateInformationModel.AnalysisCode)).Value;
                replicateInformation.AnalyteName = document.Root.Attribute(nameof(ReplicateInformationModel.AnalyteName)).Value;
                replicateInformation.BaseMDL = document.Root.Attribute(nameof(ReplicateInformationModel.BaseMDL)).Value;

                var replicatesElement = document.Root.Element("Replicates");
                // A non-numeric or non-boolean text throws FormatException, which neither handler
                // catches, so it reaches the caller as it is.
                replicateInformation.NextReplicateId = Convert.ToInt32(replicatesElement.Attribute("NextReplicateID").Value);
                replicateInformation.DefaultReplicatesDeleted = Convert.ToBoolean(replicatesElement.Attribute("DefaultReplicatesDeleted").Value);

                // Only children named Replicate are kept; any other child element of Replicates is
                // skipped.
                replicateInformation.Replicates = new ReplicateModelCollection(replicatesElement.Elements()
                    .Where(replicateElement => replicateElement.Name == "Replicate")
                    .Select(replicateElement => GetReplicateFromXml(replicateElement, timeZoneInMinutes)));

                var processingInformationElement = document.Root.Element("ProcessingInformation");

                var outputElement = processingInformationElement.Element("Output");

                replicateInformation.Output = new ReplicateOutputModel()
                {
                    Method = outputElement.Attribute("Method").Value
                };

                // The parse result is ignored, so an unrecognised value leaves the zero value of
                // ReplicateSelection. The writer stores GetTitle() of this value, so a member
                // whose title differs from its name comes back as that zero value.
                Enum.TryParse(outputElement.Attribute("MethodAppliedOn").Value, out ReplicateSelection methodAppliedOn);
                replicateInformation.Output.MethodAppliedOnReplicates = methodAppliedOn;

                // Output must hold a Replicate child; if it has none, the null element fails
                // inside GetReplicateFromXml and surfaces as ArgumentException.
                replicateInformation.Output.Replicate = GetReplicateFromXml(outputElement.Element("Replicate"), timeZoneInMinutes);

                var selectedReplicatesElement = processingInformationElement.Element("SelectedReplicates");

                replicateInformation.SelectedReplicates = new ReplicateModelCollection(selectedReplicatesElement.Elements()
                    .Where(replicateElement => replicateElement.Name == "Replicate")
                    .Select(replicateElement => GetReplicateFromXml(replicateElement, timeZoneInMinutes)));

                var graphConfiguration = processingInformationElement.Element("GraphConfigurations");

                // The series are nested as Series/Series: the outer element is a wrapper and only
                // its children named Series are read. ToList materialises them at once.
                replicateInformation.GraphConfiguration = new ReplicateGraphConfigurationModel()
                {
                    ShowBoundaryLines = Convert.ToBoolean(graphConfiguration.Attribute(nameof(ReplicateGraphConfigurationModel.ShowBoundaryLines)).Value),
                    Series = graphConfiguration.Element("Series").Elements()
                        .Where(seriesElement => seriesElement.Name == "Series")
                        .Select(seriesElement => GetReplicateTrendLineSeriesFromXml(seriesElement)).ToList(),
                };

                var errorBarElement = graphConfiguration.Element("ErrorBarSettings");

                replicateInformation.GraphConfiguration.ShowErrorLines = Convert.ToBoolean(errorBarElement.Attribute("ShowErrorBar").Value);
                replicateInformation.GraphConfiguration.ErrorCalculationMethod = errorBarElement.Attribute("CalculationMethod").Value;
                // Value is optional: missing or empty gives 0. It is parsed with the invariant
                // culture, matching the writer, so "2.5" reads the same under any server culture.
                replicateInformation.GraphConfiguration.ErrorLinesValue = string.IsNullOrEmpty(errorBarElement.Attribute("Value")?.Value) ? 0f : Convert.ToSingle(errorBarElement.Attribute("Value").Value, CultureInfo.InvariantCulture);

                var standardCalculations = processingInformationElement.Element("StandardCalculations");

                replicateInformation.StandardCalculations = new ReplicateModelCollection(standardCalculations.Elements()
                    .Where(replicateElement => replicateElement.Name == "Replicate")
                    .Select(replicateElement => GetReplicateFromXml(replicateElement, timeZoneInMinutes)));
            }
            catch (NullReferenceException ex)
            {
                // NullReferenceException here means an expected element or attribute was absent;
                // it is reported as ArgumentException with a common prefix.
                throw new ArgumentException("Invalid input XML format. " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                // ArgumentException also comes from XDocument.Parse when the string is null
                // (ArgumentNullException derives from it), and it gets the same prefix.
                throw new ArgumentException("Invalid input XML format. " + ex.Message);
            }

            return replicateInformation;
        }

        /// <summary>
        /// SeqNo, Result, Analyst, Date and ViolType are required. Comment, MDL, DilutionFactor,
        /// ViolValue and IsChecked may be absent. DilutionFactor falls back to "1" when missing or
        /// empty and is parsed with the current culture, unlike ErrorLinesValue. Date is parsed,
        /// shifted back by the offset and tagged UTC: with timeZoneInMinutes 120, a stored 10:30
        /// becomes 08:30 UTC.
        /// </summary>
        private static ReplicateModel GetReplicateFromXml(XElement replicateElement, int timeZoneInMinutes)
        {
            var replicate = new ReplicateModel
            {
                SequenceNumber = replicateElement.Attribute("SeqNo").Value,
                Result = replicateElement.Attribute(nameof(ReplicateModel.Result)).Value,
                Comment = replicateElement.Attribute(nameof(ReplicateModel.Comment))?.Value,
                MDL = replicateElement.Attribute(nameof(ReplicateModel.MDL))?.Value,
                Analyst = replicateElement.Attribute(nameof(ReplicateModel.Analyst)).Value,
                DilutionFactor = Convert.ToSingle(!string.IsNullOrEmpty(replicateElement.Attribute(nameof(ReplicateModel.DilutionFactor))?.Value) ?
                    replicateElement.Attribute(nameof(ReplicateModel.DilutionFactor))?.Value :
                    "1"),
                Date = DateTime.SpecifyKind(DateTime.Parse(replicateElement.Attribute(nameof(ReplicateModel.Date)).Value).AddMinutes(-1 * timeZoneInMinutes), DateTimeKind.Utc),
            };

            // The writer emits ViolType as an integer, and Enum.TryParse accepts numeric strings,
            // so it reads back. Unparsable text gives the enum's zero value.
            Enum.TryParse(replicateElement.Attribute("ViolType").Value, out ResultViolationType violationType);
            replicate.ViolationType = violationType;

            replicate.ViolationValue = replicateElement.Attribute("ViolValue")?.Value;
            // Convert.ToBoolean on a null string returns false, so a missing IsChecked reads as
            // false.
            replicate.IsChecked = Convert.ToBoolean(replicateElement.Attribute(nameof(ReplicateModel.IsChecked))?.Value);

            return replicate;
        }

        /// <summary>
        /// All three attributes are required; SeqNo and TrendLinePeriod must be integer text.
        /// </summary>
        private static ReplicateTrendLineSeriesModel GetReplicateTrendLineSeriesFromXml(XElement seriesElement) => new ReplicateTrendLineSeriesModel
        {
            SequenceNumber = Convert.ToInt32(seriesElement.Attribute("SeqNo").Value),
            Type = seriesElement.Attribute("TrendLineType").Value,
            Period = Convert.ToInt32(seriesElement.Attribute("TrendLinePeriod").Value),
        };

        /// <summary>
        /// Mirror of ConvertToModel: scalars copied, Configuration serialised back to XML with the
        /// same offset.
        /// </summary>
        public static ReplicateDataRawModel ConvertToRaw(this ReplicateDataModel model, int timeZoneInMinutes)
        {
            return new ReplicateDataRawModel
            {
                SampleId = model.SampleId,
                AnalysisCode = model.AnalysisCode,
                Analyte = model.Analyte,
                Configuration = GetXmlFromReplicateInformation(model.Configuration, timeZoneInMinutes),
                CreatedBy = model.CreatedBy,
                CreatedDate = model.CreatedDate,
                Hsec = model.Hsec,
                ModifiedBy = model.ModifiedBy,
                ModifiedDate = model.ModifiedDate
            };
        }

        /// <summary>
        /// Builds the elements in the names and nesting that GetReplicateInformationFromXml
        /// expects. Each Element lookup below returns the child added just before it, because each
        /// name is added once per parent.
        /// </summary>
        private static string GetXmlFromReplicateInformation(ReplicateInformationModel model, int timeZoneInMinutes)
        {
            var document = new XDocument();

            var replicateInformationElement = new XElement("ReplicateInformation");
            replicateInformationElement.AddAttributeAndSetValue("SampNo", model.SampleId);
            replicateInformationElement.AddAttributeAndSetValue(nameof(ReplicateInformationModel.LocationCode), model.LocationCode);
            replicateInformationElement.AddAttributeAndSetValue(nameof(ReplicateInformationModel.AnalysisCode), model.AnalysisCode);
            replicateInformationElement.AddAttributeAndSetValue(nameof(ReplicateInformationModel.AnalyteName), model.AnalyteName);
            replicateInformationElement.AddAttributeAndSetValue(nameof(ReplicateInformationModel.BaseMDL), model.BaseMDL);

            var replicatesElement = new XElement("Replicates");
            replicatesElement.AddAttributeAndSetValue("NextReplicateID", model.NextReplicateId);
            replicatesElement.AddAttributeAndSetValue("DefaultReplicatesDeleted", model.DefaultReplicatesDeleted);

            model.Replicates.ForEach(replicate =>
            {
                replicatesElement.Add(GetXmlFromReplicate(replicate, timeZoneInMinutes));
            });

            replicateInformationElement.Add(replicatesElement);

            var processingInformationElement = new XElement("ProcessingInformation");

            // Output
            processingInformationElement.Add(new XElement("Output"));
            processingInformationElement.Element("Output").AddAttributeAndSetValue("Method", model.Output.Method);
            processingInformationElement.Element("Output").AddAttributeAndSetValue("MethodAppliedOn", model.Output.MethodAppliedOnReplicates.GetTitle());
            // The output replicate keeps MDL and DilutionFactor, as the stored and standard
            // replicates do.
            processingInformationElement.Element("Output").Add(GetXmlFromReplicate(model.Output.Replicate, timeZoneInMinutes));

            // SelectedReplicates
            processingInformationElement.Add(new XElement("SelectedReplicates"));

            model.SelectedReplicates.ForEach(replicate =>
            {
                // Selected replicates are written without MDL and DilutionFactor, so reading them
                // back yields MDL null and DilutionFactor 1.
                processingInformationElement.Element("SelectedReplicates").Add(GetXmlFromReplicate(replicate, timeZoneInMinutes, false));
            });

            // GraphConfigurations
            var graphConfiguratoinsElement = new XElement("GraphConfigurations");
            // nameof on the member access yields "ShowBoundaryLines", the same name the reader
            // looks up.
            graphConfiguratoinsElement.AddAttributeAndSetValue(nameof(model.GraphConfiguration.ShowBoundaryLines), model.GraphConfiguration.ShowBoundaryLines);
            graphConfiguratoinsElement.Add(new XElement("Series"));

            model.GraphConfiguration.Series.ForEach(series =>
            {
                graphConfiguratoinsElement.Element("Series").Add(GetXmlFromReplicateTrendLineSeries(series));
            });

            var errorSettingsElement = new XElement("ErrorBarSettings");

            errorSettingsElement.AddAttributeAndSetValue("ShowErrorBar", model.GraphConfiguration.ShowErrorLines);
            errorSettingsElement.AddAttributeAndSetValue("CalculationMethod", model.GraphConfiguration.ErrorCalculationMethod);
            // Invariant culture keeps the decimal point, matching the reader's invariant parse.
            errorSettingsElement.AddAttributeAndSetValue("Value", model.GraphConfiguration.ErrorLinesValue.ToString(CultureInfo.InvariantCulture));

            graphConfiguratoinsElement.Add(errorSettingsElement);

            processingInformationElement.Add(graphConfiguratoinsElement);

            // StandardCalculations
            processingInformationElement.Add(new XElement("StandardCalculations"));
            model.StandardCalculations.ForEach(replicate =>
            {
                processingInformationElement.Element("StandardCalculations").Add(GetXmlFromReplicate(replicate, timeZoneInMinutes));
            });

            replicateInformationElement.Add(processingInformationElement);
            document.Add(replicateInformationElement);

            // XDocument.ToString produces indented XML without an XML declaration.
            return document.ToString();
        }

        private static XElement GetXmlFromReplicate(ReplicateModel model, int timeZoneInMinutes, bool specifyMDLAndDilFactor = true)
        {
            var replicateElement = new XElement("Replicate");
            // A null sequence number is replaced by an empty string, so the value passed is never
            // null and the reader's required SeqNo lookup has text to read.
            replicateElement.AddAttributeAndSetValue("SeqNo", string.IsNullOrEmpty(model.SequenceNumber) ? string.Empty : model.SequenceNumber);
            replicateElement.AddAttributeAndSetValue(nameof(ReplicateModel.Result), model.Result);

            if (specifyMDLAndDilFactor)
            {
                replicateElement.AddAttributeAndSetValue(nameof(ReplicateModel.MDL), model.MDL);
                replicateElement.AddAttributeAndSetValue(nameof(ReplicateModel.DilutionFactor), model.DilutionFactor);
            }

            replicateElement.AddAttributeAndSetValue(nameof(ReplicateModel.Comment), model.Comment);
            replicateElement.AddAttributeAndSetValue(nameof(ReplicateModel.Analyst), model.Analyst);
            replicateElement.AddAttributeAndSetValue(nameof(ReplicateModel.IsChecked), model.IsChecked);
            // Inverse of the reader's shift: a UTC 08:30 with offset 120 is written as local
            // 10:30, with its kind cleared to Unspecified.
            replicateElement.AddAttributeAndSetValue(nameof(ReplicateModel.Date), DateTime.SpecifyKind(model.Date.AddMinutes(timeZoneInMinutes), DateTimeKind.Unspecified));
            // The enum is stored as its integer value, which Enum.TryParse reads back.
            replicateElement.AddAttributeAndSetValue("ViolType", (int)model.ViolationType);
            replicateElement.AddAttributeAndSetValue("ViolValue", model.ViolationValue);

            return replicateElement;
        }

        private static XElement GetXmlFromReplicateTrendLineSeries(ReplicateTrendLineSeriesModel model)
        {
            var seriesElement = new XElement("Series");
            seriesElement.AddAttributeAndSetValue("SeqNo", model.SequenceNumber);
            seriesElement.AddAttributeAndSetValue("TrendLineType", model.Type);
            seriesElement.AddAttributeAndSetValue("TrendLinePeriod", model.Period);

            return seriesElement;
        }
    }
}
