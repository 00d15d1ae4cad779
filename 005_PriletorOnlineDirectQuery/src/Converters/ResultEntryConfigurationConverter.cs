/*
 * Reads a result entry template's configuration XML from RawConfigurationXml and writes it back
 * onto the same model as Yes/No flags and six item lists. Root attributes give the flags. Each
 * list is rebuilt from the root's direct child elements of one name, each element turned into a
 * ResultEntryHeaderItem by one of two private readers, then sorted by Number. The model's lists
 * must already exist, since they are cleared before filling. A NullReferenceException raised
 * anywhere in the parse is rethrown as an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Priletor.Online.DirectQuery.Extensions;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.Converters
{
    
    public static class ResultEntryConfigurationConverter
    {
        /// <summary>
        /// Element names are matched exactly, including case, and only against direct children of
        /// the root.
        /// </summary>
        private const string SAMPLE_HEADER_ITEM_ELEMENT_NAME = "SampleHeaderItem";
        private const string SAMPLE_SORT_ITEM_ELEMENT_NAME = "SampleSortItem";
        private const string ANALYSIS_HEADER_ITEM_ELEMENT_NAME = "TestHeaderItem";
        private const string ANALYSIS_CODE_ITEM_ELEMENT_NAME = "TemplateTest";
        private const string SINGLE_COMPONENT_RESULT_ITEM_ELEMENT_NAME = "SCResultItem";
        private const string MULTIPLE_COMPONENT_RESULT_ITEM_ELEMENT_NAME = "MCResultItem";
        private const string DEPARTMENT_ITEM_ELEMENT_NAME = "DepartmentItem";

        private static readonly Dictionary<string, string> _codesMap = new Dictionary<string, string>()
        {
            {"AUDT", "Audit entry indicator"},
            {"ACOD", "Analysis code"  },
            {"ANAM", "Analysis name"  },
            {"ADEP", "Department"     },
            {"ACAS", "CAS number"     },
            {"AREF", "Method reference"},
            {"AUNT", "Unit"           },
            {"TMDL", "Default MDL"    },
            {"ARLT", "Result"         },
            {"ADUE", "Analysis due date (RO)"},
            {"AETIME", "Analysis end time"    },
            {"ASDATE", "Analysis start date"  },
            {"ASTIME", "Analysis start time"  },
            {"ASSIGNA", "Analyst assigned to (RO)" },
            {"ANL", "Analyst initials" },
            {"ACASNUMBER", "CAS number (RO)"  },
            {"ADILFACT", "Dilution factor"    },
            {"ASSIGNI", "Instrument assigned to (RO)" },
            {"APQL", "Method PQL" },
            {"PAMDF", "PAM Dilution factor" },
            {"PAMRL", "PAM reporting limit (RO)"  },
            {"AQUAL", "Qualifier"  },
            {"RRAW", "Raw result"  },
            {"RREF", "Result Method"  },
            {"ARLT2", "Secondary result" },
            {"ANLVAL", "Validated indicator (RO)" },
            {"AEDATE", "Analysis End date"    },
            {"AMDL", "Analysis MDL"   },
            {"AUNIT", "Unit" }
        };


        public static void UpdateCollectionsFromXml(this ResultEntryTemplateModel model)
        {
            try
            {
                var xml = XDocument.Parse(model.RawConfigurationXml);
                // A flag is true only when its attribute exists and equals yes in any case: "YES"
                // gives true, while "true" or a missing attribute gives false.
                model.SamplesDown = xml.Root.Attribute("SamplesDown")?.Value?.ToLower() == "yes";
                model.AddUnselectedTests = xml.Root.Attribute("AddUnselectedTests")?.Value?.ToLower() == "yes";
                // AddAnalysesForSamples has no attribute of its own and always mirrors
                // AddUnselectedTests.
                model.AddAnalysesForSamples = model.AddUnselectedTests;
                model.DisplayTestStats = xml.Root.Attribute("DisplayTestStats")?.Value?.ToLower() == "yes";

                // Sample Header Items
                model.SampleHeaderItems.Clear();
                // A null list on the model fails at Clear with a NullReferenceException, which the
                // catch turns into an ArgumentException.
                foreach (var element in xml.Root.Elements(SAMPLE_HEADER_ITEM_ELEMENT_NAME))
                {
                    var sampleHeaderItem = GetBaseElementFromXml(element);
                    model.SampleHeaderItems.Add(sampleHeaderItem);
                }

                // Sorting assigns a new list, so any reference held to the old list still sees the
                // items in document order. OrderBy is stable, so items with equal Number keep
                // document order. Example: ItemNumb values 3, 1, 2 end up as 1, 2, 3.
                model.SampleHeaderItems = model.SampleHeaderItems.OrderBy(x => x.Number).ToList();

                // Sample Sort Items
                model.SampleSortItems.Clear();
                foreach (var element in xml.Root.Elements(SAMPLE_SORT_ITEM_ELEMENT_NAME))
                {
                    var sampleSortItem = GetBaseElementFromXml(element);
                    model.SampleSortItems.Add(sampleSortItem);
                }

                model.SampleSortItems = model.SampleSortItems.OrderBy(x => x.Number).ToList();

                // Analyses Header Items
                model.AnalysesHeaderItems.Clear();
                foreach (var element in xml.Root.Elements(ANALYSIS_HEADER_ITEM_ELEMENT_NAME))
                {
                    var analysesHeaderItem = GetBaseElementFromXml(element);
                    model.AnalysesHeaderItems.Add(analysesHeaderItem);
                }

                model.AnalysesHeaderItems = model.AnalysesHeaderItems.OrderBy(x => x.Number).ToList();

                // Extra Analyses Items (a.k.a Analysis Codes)
                model.ExtraAnalysesItems.Clear();
                foreach (var element in xml.Root.Elements(ANALYSIS_CODE_ITEM_ELEMENT_NAME))
                {
                    // Template tests use TestCode and TestNumb instead of ItemCode and ItemNumb,
                    // and carry no read-only flag, so IsReadOnly stays false.
                    var analysisItem = GetAnalysisElementFromXml(element);
                    model.ExtraAnalysesItems.Add(analysisItem);
                }

                model.ExtraAnalysesItems = model.ExtraAnalysesItems.OrderBy(x => x.Number).ToList();

                // Single Component Result Items
                model.SingleComponentResultItems.Clear();
                foreach (var element in xml.Root.Elements(SINGLE_COMPONENT_RESULT_ITEM_ELEMENT_NAME))
                {
                    var resultItem = GetBaseElementFromXml(element);
                    model.SingleComponentResultItems.Add(resultItem);
                }

                model.SingleComponentResultItems = model.SingleComponentResultItems.OrderBy(x => x.Number).ToList();

                // Multiple Component Result Items
                model.MultipleComponentResultItems.Clear();
                foreach (var element in xml.Root.Elements(MULTIPLE_COMPONENT_RESULT_ITEM_ELEMENT_NAME))
                {
                    var resultItem = GetBaseElementFromXml(element);
                    model.MultipleComponentResultItems.Add(resultItem);
                }

                model.MultipleComponentResultItems = model.MultipleComponentResultItems.OrderBy(x => x.Number).ToList();
            }
            catch (NullReferenceException ex)
            {
                // Only NullReferenceException is wrapped; malformed XML, a non-numeric number
                // attribute or a null RawConfigurationXml raise their own exception types.
                throw new ArgumentException("Invalid input XML format. " + ex.Message);
            }
        }

        public static void UpdateXmlFromCollections(this ResultEntryTemplateModel model)
        {
        }

        /// <summary>
        /// A missing ItemNumb gives Number 0, since Convert.ToInt32 maps a null string to 0, while
        /// a non-numeric value throws FormatException. A missing ReadOnly gives false.
        /// </summary>
        private static ResultEntryHeaderItem GetBaseElementFromXml(XElement element)
        {
            return new ResultEntryHeaderItem
            {
                Code = element.Attribute("ItemCode")?.Value,
                Number = Convert.ToInt32(element.Attribute("ItemNumb")?.Value),
                IsReadOnly = element.Attribute("ReadOnly")?.Value.ToLower() == "yes"
            };
        }

        private static ResultEntryHeaderItem GetAnalysisElementFromXml(XElement element)
        {
            return new ResultEntryHeaderItem
            {
                Code = element.Attribute("TestCode")?.Value,
                Number = Convert.ToInt32(element.Attribute("TestNumb")?.Value)
            };
        }

        /// <summary>
        /// Builds one element in the opposite direction, storing Code as ItemName, Number as
        /// ItemNumb and IsReadOnly as Yes or No. The readers' case-insensitive ReadOnly check reads
        /// Yes and No back as true and false.
        /// </summary>
        private static XElement GetXmlFromElement(string name, ResultEntryHeaderItem model)
        {
            var element = new XElement(name);
            element.AddAttributeAndSetValue("ItemName", model.Code);
            element.AddAttributeAndSetValue("ItemNumb", model.Number);
            element.AddAttributeAndSetValue("ReadOnly", model.IsReadOnly ? "Yes" : "No");

            return element;
        }
    }
}
