/*
 * Builds and reads audit-trail records for samples, analyses, results and replicates. Search pages
 * rows from IAuditTrailQueries and then gives each row a display label in ChangedItemParsed
 * through a fixed series of passes. Each later pass overwrites the label an earlier one set: first
 * a generic parse of the raw ChangedItem code, then analysis and replicate rewrites keyed on
 * ObjectType, then web or desktop alias lookups for mapped codes, PS_/US_ columns, SI_ fields and
 * sample properties. GetResultAuditTrails and GetAnalysisAuditTrails work the other way, turning
 * changed-field dictionaries into AuditTrailRawModel entries whose labels use the same prefixes
 * the parsers decode. GetBasicAuditTrail and GetBasicAuditTrailAnalysis stamp each new entry with
 * the UTC time, user, Hsec and checksum version from the application context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.AuditTrails;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Implements IAuditTrailLogic on top of AuditTrailBasicLogic. Apart from the two injected
    /// services, its fields are fixed lookup tables that no shown code modifies, so each call works
    /// only from its arguments, the application context and query results.
    /// </summary>
    public class AuditTrailLogic : AuditTrailBasicLogic, IAuditTrailLogic
    {
        /// <summary>
        /// Supplies the connection time zone and checksum version, plus the user name and Hsec
        /// stamped on new entries.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IAuditTrailQueries _auditTrailQueries;
        /// <summary>
        /// Maps a prefix of a raw ChangedItem code to the field name used for alias lookups in
        /// Search. Matching there is by StartsWith, so any code beginning with a key takes that
        /// key's alias. Sample-property rows whose code begins with a key are left out of the later
        /// sample-field pass, so this alias is not overwritten.
        /// </summary>
        private readonly Dictionary<string, string> _aliasesMap = new Dictionary<string, string>
        {
            {"SH_SCOL", "sampleCollector"},
            {"SH_LBAT", "logBatch"},
            {"SH_QAQCBAT", "qaqcBatch"},
            {"SH_SDAT", "submitted"},
            {"SH_CDAT", "collected"},
            {"SH_DDAT", "duedate"},
            {"SH_DSCR", "sample_locdescr"},
            {"SH_BAD1", "sample_invadd1"},
            {"SH_BAD2", "sample_invadd2"},
            {"SH_BAD3", "sample_invadd3"},
            {"SH_BAD4", "sample_invadd4"},
            {"SH_BAD5", "sample_invadd5"},
            {"SH_PORD", "poNumber"},
            {"SH_PROJ", "project"},
            {"SH_PLST", "sample_pricelist"},
            {"SH_DCOP", "dCopy"},
            {"SH_DVAL", "doval"},
            {"SH_DINV", "doInv"},
            {"SH_SSTA", "status"},
            {"SH_VUSR", "validUser"},
            {"SH_VDAT", "valdate"},
            {"SH_DSPEC", "doSpec"},
            {"SH_LCOD", "locationCode"}
        };

        /// <summary>
        /// Phrases that mark a ChangedItem as already readable. ParsePropertyName returns the item
        /// unchanged when it contains any of them as a case-sensitive substring, so "Sample status"
        /// passes through because it contains "Sample". Entries with a trailing space are distinct
        /// strings from the ones without it.
        /// </summary>
        private readonly List<string> _webFriendlyParameters = new List<string>
        {
            "Attachment",
            "Attachment description",
            "Address",
            "Collection due date",
            "Report date",
            "Sample regulatory due date",
            "Special information field value",
            "Name",
            "Sample",
            "Description",
            "Owner",
            "Report recipient",
            "Comments",
            "Special information form",
            "Parameter name",
            "Log batch name",
            "Sample number",
            "Electronic signature",
            "Log batch",
            "Collection group",
            "Collection status",
            "Parameter ",
            "Special information form ",
            "Special information field",
            "Sign user",
            "Is reviewed",
            "Scheduled sample status",
            "Read owner",
            "Custody tracking report",
            "Latitude expected",
            "Longitude expected",
            "Longitude real",
            "Latitude real",
            "Address real",
            "Collection OK date",
            "OK to collect",
            "Requested date",
            "Ship date",
            "Laboratory release date",
            "Completed date",
            "Production OK date"
        };

        /// <summary>
        /// The context is also passed to the base class. The reference kept here feeds the
        /// time-zone arithmetic in Search and the stamping in the GetBasicAuditTrail methods.
        /// </summary>
        public AuditTrailLogic(IApplicationContext applicationContext, IAuditTrailQueries auditTrailQueries) : base(applicationContext)
        {
            _applicationContext = applicationContext;
            _auditTrailQueries = auditTrailQueries;
        }

        /// <summary>
        /// Tells the client whether a change reason can be typed or picked from earlier ones for
        /// the given object type.
        /// </summary>
        public async Task<AuditTrailObjectConfigurationModel> GetConfiguration(string entity)
        {
            var configuration = await _auditTrailQueries.GetConfigurationForObjectType(entity);

            // A missing per-object Required flag counts as required. The reason options are filled
            // only when both the object setting and the global setting require audit; otherwise a
            // freshly constructed model is returned untouched.
            var required = configuration.Required ?? true;
            var result = new AuditTrailObjectConfigurationModel();
            if (required && configuration.RequiredGlobal)
            {
                result.AllowCustomReason = configuration.AllowCustomReason;
                result.AllowPreviousReason = configuration.AllowPreviousReason;
                if (result.AllowPreviousReason)
                {
                    // Earlier reasons are fetched only when picking them is allowed. Blank or null
                    // ones are dropped so the list offers no empty choice.
                    var previousReasons = await _auditTrailQueries.GetPreviousReasons();
                    result.PreviousReasons = previousReasons.Where(x => !string.IsNullOrEmpty(x.Reason));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one page of audit rows for the entity and id with display labels resolved. The
        /// total comes from the query rows, not from counting the page.
        /// </summary>
        public async Task<PageResponse<AuditTrailModel>> Search(string entity, string id,
            PageRequest<AuditTrailFilter> request, string timeZone, bool isMilitaryTime)
        {
            TimeSpan timeZoneOffset = TimeSpan.Zero;

            if (!string.IsNullOrWhiteSpace(timeZone))
            {
                // The client's offset, e.g. "+02:00", loses its plus sign before parsing, and
                // TryParse accepts a leading minus such as "-05:00". An unparsable value leaves
                // the offset at zero, because TryParse writes the default value on failure.
                TimeSpan.TryParse(timeZone?.Replace("+", ""), out timeZoneOffset);
            }

            // Subtracts the connection's own time zone so the offset becomes relative to it. For
            // example, a client at +02:00 with TimeZoneInMinutes 60 gives +01:00, and with 180
            // gives -01:00.
            timeZoneOffset = timeZoneOffset.Add(TimeSpan.FromMinutes(-1 * _applicationContext.ConnectionInfo.TimeZoneInMinutes));

            // Reformats the signed offset as ±hh:mm for the query. Duration makes a negative value
            // positive before formatting, so -90 minutes becomes "-01:30". The hh specifier shows
            // only the hours component, so an offset of a day or more loses its days.
            timeZone = timeZoneOffset.Ticks >= 0
                ? $"+{timeZoneOffset:hh\\:mm}"
                : $"-{timeZoneOffset.Duration():hh\\:mm}";

            // Paging, filter and sort are all pushed to the query. The rest of the method only
            // relabels the returned rows.
            IEnumerable<AuditTrailModel> contents = await _auditTrailQueries.GetPageOfAuditTrails(
                entity,
                id,
                request.Skip,
                request.Take,
                request.Filter,
                request.SortField,
                request.SortOrder,
                timeZone,
                isMilitaryTime);

            // Every relabeling pass below mutates the models in place through result, so it needs
            // each enumeration of the sequence to yield the same instances. contents is used again
            // at the end for the total.
            IEnumerable<AuditTrailModel> result = contents;

            // Desktop aliases and user field names are loaded once, up front, and reused by the
            // alias passes.
            IEnumerable<AliasItemNameModel> desktopAliases = _auditTrailQueries.GetDesktopAliases();

            IEnumerable<string> userFieldNames = await _auditTrailQueries.GetUserFieldNames();

            // First pass: a generic label from the raw code for every row, which is empty for
            // unknown prefixes. Later passes overwrite it for the rows they recognise.
            result.ToList().ForEach(at =>
            {
                at.ChangedItemParsed = new AliasItemNameModel(ParsePropertyName(at.ChangedItem, at.NewValueText), true);
            });

            // Analysis rows get a label built from their ObjectId. When GetAnalysisPropertyName
            // returns null or empty, the generic label stays.
            result.Where(at => at.ObjectType == "SAMPLE|ANALYSIS").ToList().ForEach(at =>
            {
                var analysisPropertyName = GetAnalysisPropertyName(at);
                if (!string.IsNullOrEmpty(analysisPropertyName))
                {
                    at.ChangedItemParsed = new AliasItemNameModel(analysisPropertyName, true);
                }
            });

            // Replicate rows are always relabeled, with either their replicate number or
            // "General".
            result.Where(at => at.ObjectType == "SAMPLE|ANALYSIS|REPLICATE").ToList().ForEach(at =>
            {
                at.ChangedItemParsed = new AliasItemNameModel(GetReplicatePropertyName(at.ChangedItem, at.ObjectId), true);
            });

            // Collects the alias-map keys that prefix at least one row on this page, so each
            // lookup happens once per key rather than once per row.
            IEnumerable<string> specialCodes = _aliasesMap.Keys.Where(k => result.Any(x => x.ChangedItem.StartsWith(k))).Distinct();
            if (specialCodes.Any())
            {
                foreach (var specialCode in specialCodes)
                {
                    // Label precedence: a web alias for the mapped field first, else the display
                    // name of a desktop alias with the same field name, else the bare field name
                    // flagged false.
                    var aliasName = await _auditTrailQueries.GetWebAliasByFieldNameAsync(_aliasesMap[specialCode]);
                    AliasItemNameModel aliasObject = aliasName != null
                        ? new AliasItemNameModel(aliasName, true)
                        : desktopAliases.Any(x => x.FieldName == _aliasesMap[specialCode])
                            ? new AliasItemNameModel(desktopAliases.First(x => x.FieldName == _aliasesMap[specialCode]).DisplayName, true)
                            : new AliasItemNameModel(_aliasesMap[specialCode], false);
                    // IsDesktopFieldName is true only in the middle case, where the label came
                    // from the desktop alias list.
                    aliasObject.IsDesktopFieldName = aliasName == null && desktopAliases.Any(x => x.FieldName == _aliasesMap[specialCode]);

                    // All rows starting with this key share one AliasItemNameModel instance.
                    result.Where(x => x.ChangedItem.StartsWith(specialCode)).ToList().ForEach(x =>
                    {
                        x.ChangedItemParsed = aliasObject;
                    });
                }
            }

            // Columns to alias are codes starting with PS_ or US_US (case-sensitive) and any code
            // exactly equal to a user field name. Distinct keeps the Add calls below from hitting
            // a duplicate key.
            var columNames = result.Where(x => x.ChangedItem.StartsWith("PS_") || x.ChangedItem.StartsWith("US_US") || userFieldNames.Contains(x.ChangedItem))
                .Select(x => x.ChangedItem).Distinct();
            var columnNameToAliasMap = new Dictionary<string, FieldAliasModel>();
            foreach (var columName in columNames)
            {
                // Derives the column name to look up. Example: "US_US12_LAB_NOTE" splits into US,
                // US12, LAB and NOTE; US12 matches the pattern, so the lookup name is "LAB_NOTE".
                // A US code whose second part fails the pattern is skipped entirely.
                var parts = columName.Split('_');
                var firstPart = parts[0].ToLower();
                // This prefix test is case-insensitive, so a user field name beginning with us_ or
                // ps_ takes the same branch as the fixed prefixes.
                if (firstPart == "us")
                {
                    if (parts.Length >= 3 && new Regex(@"^US[0-9]+$").IsMatch(parts[1]))
                    {
                        columnNameToAliasMap.Add(columName, new FieldAliasModel
                        {
                            Original = ConcatWith(parts.Skip(2), '_')
                        });
                    }

                    continue;
                }

                // PS codes drop only the prefix, so "PS_PSCMT" is looked up as "PSCMT".
                if (firstPart == "ps")
                {
                    if (parts.Length >= 2)
                    {
                        columnNameToAliasMap.Add(columName, new FieldAliasModel
                        {
                            Original = ConcatWith(parts.Skip(1), '_')
                        });
                    }

                    continue;
                }

                // Plain user field names are looked up as they are.
                columnNameToAliasMap.Add(columName, new FieldAliasModel
                {
                    Original = columName
                });
            }

            // One batched lookup covers all derived names. Each entry then takes the first alias
            // whose Original matches and copies its Alias and FieldName.
            var aliases = await _auditTrailQueries.GetWebAliasesByColumnNames(columnNameToAliasMap.Select(x => x.Value.Original));
            foreach (var columnNameToAlias in columnNameToAliasMap)
            {
                var wAlias = aliases.FirstOrDefault(x => x.Original == columnNameToAlias.Value.Original);
                if (wAlias != null)
                {
                    columnNameToAlias.Value.Alias = wAlias.Alias;
                    columnNameToAlias.Value.FieldName = wAlias.FieldName;
                }
            }

            // Entries with no matching FieldName are discarded, so rows without a known alias keep
            // whatever label earlier passes gave them.
            columnNameToAliasMap = columnNameToAliasMap.Where(x => !string.IsNullOrEmpty(x.Value.FieldName)).ToDictionary(p => p.Key, p => p.Value);
            foreach (var at in result.Where(x => columnNameToAliasMap.ContainsKey(x.ChangedItem)))
            {
                // PS rows always get a label here, falling back to the field name flagged false.
                // Other rows are relabeled only when an alias exists.
                if (at.ChangedItem.StartsWith("PS_"))
                {
                    at.ChangedItemParsed = columnNameToAliasMap[at.ChangedItem].Alias != null
                        ? new AliasItemNameModel(columnNameToAliasMap[at.ChangedItem].Alias, true)
                        : new AliasItemNameModel(columnNameToAliasMap[at.ChangedItem].FieldName, false);
                }
                else if (columnNameToAliasMap[at.ChangedItem].Alias != null)
                {
                    at.ChangedItemParsed = new AliasItemNameModel(columnNameToAliasMap[at.ChangedItem].Alias, true);
                }
            }

            // Special info fields. Example: "SI_SI3_LAB_NOTE" looks up an alias for "LAB_NOTE"
            // scoped by the row's ObjectId, and without one becomes "Special info field 3: Lab
            // note". Codes whose second part is not SI followed by digits keep their earlier
            // label.
            foreach (var at in result.Where(x => x.ChangedItem.StartsWith("SI_SI")))
            {
                var parts = at.ChangedItem.Split('_');
                var siRegex = new Regex(@"^SI[0-9]+$");
                if (parts.Length >= 3 && siRegex.IsMatch(parts[1]))
                {
                    var alias = await _auditTrailQueries.GetWebAliasForSpecialInfoField(ConcatWith(parts.Skip(2), '_'), at.ObjectId);
                    at.ChangedItemParsed = alias != null
                        ? new AliasItemNameModel(alias, true)
                        : new AliasItemNameModel("Special info field " + parts[1].Substring(2) + ": " + ConcatWith(parts.Skip(2), ' ', true), true);
                }
            }

            // Sample property codes, found by value in SamplePropertyNames.PropertyNames, minus
            // those already handled by the alias-map pass.
            IEnumerable<string> sampleFieldChangedItemNames = result.Where(x =>
                SamplePropertyNames.PropertyNames.Values.Contains(x.ChangedItem)
                && !_aliasesMap.Keys.Any(y => x.ChangedItem.StartsWith(y))
            ).Select(x => x.ChangedItem).Distinct();

            foreach (var sampleFieldChangedItemName in sampleFieldChangedItemNames)
            {
                // Reverse lookup of the property key for the code. First cannot fail, because the
                // filter above kept only codes present among the values. If two keys share a
                // value, the first in enumeration order is used.
                var sampleField = SamplePropertyNames.PropertyNames.Keys
                    .First(x => SamplePropertyNames.PropertyNames[x] == sampleFieldChangedItemName);
                // Without a query alias for the property, the row keeps its earlier label.
                // Otherwise it gets a web alias or, failing that, the bare query alias flagged
                // false.
                var fieldName = SampleMapping.Map?[sampleField]?.QueryAlias;
                if (fieldName != null)
                {
                    var alias = await _auditTrailQueries.GetWebAliasByFieldNameAsync(fieldName);
                    AliasItemNameModel aliasObject = alias != null
                        ? new AliasItemNameModel(alias, true)
                        : new AliasItemNameModel(fieldName, false);

                    result.Where(x => x.ChangedItem == sampleFieldChangedItemName).ToList().ForEach(x =>
                    {
                        x.ChangedItemParsed = aliasObject;
                    });
                }
            }

            // The total is read from the first row's Total; an empty page reports 0.
            var totalCountOfRecords = contents.Any() ? contents.First().Total : 0;
            var response = new PageResponse<AuditTrailModel>(request)
            {
                PageItems = result,
                TotalCount = totalCountOfRecords,
            };

            return response;
        }

        /// <summary>
        /// Builds an analysis-row label from the ObjectId and the raw code, or returns null to keep
        /// the generic label. The ObjectId is split on '|' and the parts after the sample are
        /// joined with '_': "S1|PH" gives "PH", and "S1|PH|LEAD" gives "PH_LEAD".
        /// </summary>
        private string GetAnalysisPropertyName(AuditTrailModel at)
        {
            var idParts = at.ObjectId.Split('|');
            if (idParts.Length < 2)
            {
                return null;
            }

            // These plain names are the labels GetAnalysisAuditTrails writes instead of a coded
            // name, so they are shown as they are after the analysis part, e.g. "PH: Instrument".
            if (at.ChangedItem == "Analysis Regulatory Due Date" || at.ChangedItem == "Analysis code" || at.ChangedItem == "Instrument" || at.ChangedItem == "Preparation date")
            {
                return ConcatWith(idParts.Skip(1), '_') + ": " + at.ChangedItem;
            }

            // Any code starting with AH__ is labeled as a component name, whatever follows.
            if (at.ChangedItem.StartsWith("AH__"))
            {
                return ConcatWith(idParts.Skip(1), '_') + ": Component name";
            }

            // Codes without an underscore cannot be decoded and return null.
            var changedItemParts = at.ChangedItem.Split('_');
            if (changedItemParts.Length < 2)
            {
                return null;
            }

            // The prefix is lowercased, so the match is case-insensitive.
            var firstPart = changedItemParts[0].ToLower();
            switch (firstPart)
            {
                case "ct":
                    // Comments use only the analysis code part, idParts[1], even when the ObjectId
                    // also carries an analyte.
                    return idParts[1] + ": Analysis comment";
                case "ah":
                    // A code equal to AH_ plus the analysis code marks a narrative result when
                    // that code's analysis type is Narrative. Otherwise it falls through to the
                    // suffix table, where the analysis code itself is the suffix, which yields
                    // null unless it equals one of the listed suffixes.
                    if (at.ChangedItem == "AH_" + idParts[1])
                    {
                        if (idParts[1].ToAnalysisType() == AnalysisType.Narrative)
                        {
                            return idParts[1] + ": Narrative result";
                        }
                    }

                    string changedItemName = null;

                    // The last underscore part selects the label: "AH_PH_ASTA" on ObjectId "S1|PH"
                    // gives "PH: Analysis status". An unknown suffix returns null.
                    var suffix = changedItemParts.Last().ToLower();
                    switch (suffix)
                    {
                        case "asta":
                            changedItemName = "Analysis status";
                            break;
                        case "ausr":
                            changedItemName = "Analyst initials";
                            break;
                        case "astd":
                            changedItemName = "Analysis started";
                            break;
                        case "aend":
                            changedItemName = "Analysis ended";
                            break;
                        case "avda":
                            changedItemName = "Validation date";
                            break;
                        case "avus":
                            changedItemName = "Validation user";
                            break;
                        case "assa":
                            changedItemName = "Assigned analyst";
                            break;
                        case "assi":
                            changedItemName = "Assigned instrument";
                            break;
                        case "adud":
                            changedItemName = "Analysis due date";
                            break;
                        case "aprc":
                            changedItemName = "Price";
                            break;
                        case "qbat":
                            changedItemName = "Batched for QA";
                            break;
                        case "adut":
                            changedItemName = "Analysis due time";
                            break;
                    }

                    if (changedItemName != null)
                    {
                        return ConcatWith(idParts.Skip(1), '_') + ": " + changedItemName;
                    }
                    else
                    {
                        return null;
                    }

                // Result codes written by GetResultAuditTrails map to labels on the joined
                // analysis and analyte parts, e.g. "PH_LEAD: Result".
                case "r1":
                    return ConcatWith(idParts.Skip(1), '_') + ": Result";
                case "r2":
                    return ConcatWith(idParts.Skip(1), '_') + ": Secondary result";
                case "rr":
                    return ConcatWith(idParts.Skip(1), '_') + ": Raw result";
                case "rq":
                    return ConcatWith(idParts.Skip(1), '_') + ": Qualifier";
                case "rm":
                    return ConcatWith(idParts.Skip(1), '_') + ": MDL";
                case "rp":
                    return ConcatWith(idParts.Skip(1), '_') + ": PQL";
                case "ru":
                    return ConcatWith(idParts.Skip(1), '_') + ": Unit";
                case "rd":
                    return ConcatWith(idParts.Skip(1), '_') + ": Dilution factor";
                case "ra":
                    return ConcatWith(idParts.Skip(1), '_') + ": Analyst initials";
                case "rs":
                    return ConcatWith(idParts.Skip(1), '_') + ": Result start date";
                case "re":
                    return ConcatWith(idParts.Skip(1), '_') + ": Result end date";
                case "rf":
                    return ConcatWith(idParts.Skip(1), '_') + ": Result method";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns a result edit into one Modified entry per changed, recognised field. fields and
        /// origin are keyed by query alias. Keys with no ResultField mapping are ignored, and
        /// origin may be null for a result with no prior values.
        /// </summary>
        public IEnumerable<AuditTrailRawModel> GetResultAuditTrails(string sampleId, string analysisCode, string analyte,
            IDictionary<string, object> origin, IDictionary<string, object> fields)
        {
            var trails = new List<AuditTrailRawModel>();
            var fieldMappingFactory = new FieldMapping<ResultField>(FieldMapType.QueryAlias, ResultMapping.Map);
            foreach (var key in fields.Keys)
            {
                var field = fieldMappingFactory[key];
                if (field == null)
                {
                    continue;
                }

                // The old value is read with the mapping's query alias for the resolved field. A
                // null origin or a missing key gives null.
                var originalValue = origin != null && origin.ContainsKey(ResultMapping.Map[field.Value].QueryAlias)
                    ? origin[ResultMapping.Map[field.Value].QueryAlias]
                    : null;
                var dataValue = fields[key];

                switch (field)
                {
                    // Key fields only identify the result and produce no entry.
                    case ResultField.Acode:
                    case ResultField.Sampno:
                    case ResultField.Analyte:
                    case ResultField.RltNum:
                        break;

                    case ResultField.Result:
                        // Each label is a two-letter code plus the analysis code and analyte, e.g.
                        // "R1_PH_LEAD". These are the prefixes that GetAnalysisPropertyName and
                        // ParsePropertyName turn back into display text.
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"R1_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.SecondaryResult:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"R2_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.Qualifier:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"RQ_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.Mdl:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"RM_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.Pql:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"RP_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.Unit:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"RU_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.DilutionFactor:
                        // Convert.ToSingle returns 0 for a null argument, so when origin exists
                        // but lacks the dilution factor, the old value is recorded as 0 rather
                        // than null. The new value is null only when the field itself is null.
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddNumberValues(origin != null ? Convert.ToSingle(originalValue) : (float?)null,
                                dataValue != null ? Convert.ToSingle(dataValue) : (float?)null, $"RD_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.StartDate:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddDateValues((DateTime?) originalValue, TypeUtils.Cast<DateTime?>(dataValue), $"RS_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.EndDate:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddDateValues((DateTime?) originalValue, TypeUtils.Cast<DateTime?>(dataValue), $"RE_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.Analyst:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"RA_{analysisCode}_{analyte}"));
                        break;
                    case ResultField.Method:
                        trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues((string) originalValue, dataValue?.ToString(), $"RF_{analysisCode}_{analyte}"));
                        break;
                }
            }

            return trails;
        }

        /// <summary>
        /// Builds entries for adding or editing an analysis. With isNew, fields and origin are
        /// ignored and two entries record the analysis code: an Added one with reason "Analysis
        /// added" and a Modified one. Otherwise, a null fields produces nothing.
        /// </summary>
        public IEnumerable<AuditTrailRawModel> GetAnalysisAuditTrails(string sampleId, string analysisCode,
            IDictionary<string, object> origin, IDictionary<string, object> fields, bool isNew = false)
        {
            var trails = new List<AuditTrailRawModel>();
            if (isNew)
            {
                var auditTrail = GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Added, "Analysis added");
                auditTrail.AddStringValues(null, analysisCode, "Analysis code");
                trails.Add(auditTrail);
                
                auditTrail = GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified);
                auditTrail.AddStringValues(null, analysisCode, "Analysis code");
                trails.Add(auditTrail);
            }
            else if (fields != null)
            {
                // Each tracked field gets an entry only when its query alias is among the changed
                // keys. Labels are AH_{code}_{suffix} codes matching the suffix table in
                // GetAnalysisPropertyName. The exceptions are regulatory due date, instrument and
                // preparation date, which use the plain names that method checks first.
                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified)
                        .AddStringValues(origin?[AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias]?.ToString(),
                            fields[AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias]?.ToString(), $"AH_{analysisCode}_AUSR"));
                }

                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.Price].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified).AddNumberValues(
                        origin != null && origin[AnalysisMapping.Map[AnalysisField.Price].QueryAlias] != null
                            ? Convert.ToSingle(origin[AnalysisMapping.Map[AnalysisField.Price].QueryAlias])
                            : (float?)null,
                        fields[AnalysisMapping.Map[AnalysisField.Price].QueryAlias] != null
                            ? Convert.ToSingle(fields[AnalysisMapping.Map[AnalysisField.Price].QueryAlias])
                            : (float?)null, $"AH_{analysisCode}_APRC"));
                }

                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified)
                        .AddDateValues((DateTime?) origin?[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias],
                            TypeUtils.Cast<DateTime?>(fields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias]), $"AH_{analysisCode}_ASTD"));
                }

                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified)
                        .AddDateValues((DateTime?) origin?[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias],
                            TypeUtils.Cast<DateTime?>(fields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias]), $"AH_{analysisCode}_AEND"));
                }

                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified)
                        .AddDateValues((DateTime?) origin?[AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias],
                            TypeUtils.Cast<DateTime?>(fields[AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias]), $"AH_{analysisCode}_ADUD"));
                }

                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified).AddDateValues(
                        (DateTime?) origin?[AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias],
                        TypeUtils.Cast<DateTime?>(fields[AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias]),
                        $"Analysis Regulatory Due Date"));
                }

                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.AssignAnl].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified).AddStringValues(
                        origin?[AnalysisMapping.Map[AnalysisField.AssignAnl].QueryAlias]?.ToString(),
                        fields[AnalysisMapping.Map[AnalysisField.AssignAnl].QueryAlias]?.ToString(), $"AH_{analysisCode}_ASSA"));
                }

                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.AssignInst].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified).AddStringValues(
                        origin?[AnalysisMapping.Map[AnalysisField.AssignInst].QueryAlias]?.ToString(),
                        fields[AnalysisMapping.Map[AnalysisField.AssignInst].QueryAlias]?.ToString(), $"AH_{analysisCode}_ASSI"));
                }
                
                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.Instrument].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified).AddStringValues(
                        origin?[AnalysisMapping.Map[AnalysisField.Instrument].QueryAlias]?.ToString(),
                        fields[AnalysisMapping.Map[AnalysisField.Instrument].QueryAlias]?.ToString(), $"Instrument"));
                }
                
                if (fields.Keys.Contains(AnalysisMapping.Map[AnalysisField.Prepdate].QueryAlias))
                {
                    trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Modified).AddDateValues(
                        (DateTime?) origin?[AnalysisMapping.Map[AnalysisField.Prepdate].QueryAlias],
                        TypeUtils.Cast<DateTime?>(fields[AnalysisMapping.Map[AnalysisField.Prepdate].QueryAlias]),
                        $"Preparation date"));
                }

                // Every edit with non-null fields also appends two Added entries with reason
                // "Analysis status reversion". They record the previous validation user and date
                // with an empty new value; with a null origin, both old values are null.
                trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Added, "Analysis status reversion")
                    .AddStringValues(origin == null ? null : origin[AnalysisMapping.Map[AnalysisField.Avaluser].QueryAlias]?.ToString(), null,
                        $"AH_{analysisCode}_AVUS"));
                var validationDate = origin == null ? null : (DateTime?) origin[AnalysisMapping.Map[AnalysisField.Avaldate].QueryAlias];
                // A validation date earlier than ConfigurationConstants.MinValidDate is logged as
                // null. A null date compares false here and stays null.
                if (validationDate < ConfigurationConstants.MinValidDate)
                {
                    validationDate = null;
                }

                trails.Add(GetBasicAuditTrailAnalysis(sampleId, analysisCode, null, AuditTrailType.Added, "Analysis status reversion")
                    .AddDateValues(validationDate, null, $"AH_{analysisCode}_AVDA"));
            }

            return trails;
        }

        /// <summary>
        /// Passes the desktop alias list straight through from the query layer.
        /// </summary>
        public IEnumerable<AliasItemNameModel> GetDesktopAliases()
        {
            return _auditTrailQueries.GetDesktopAliases();
        }

        /// <summary>
        /// Creates an entry for any object type. AuditType holds the enum name from the F format
        /// specifier, the time is UTC, and checksum version, user and Hsec are read from the
        /// application context at call time. Changed values are left for the Add...Values
        /// extensions.
        /// </summary>
        public AuditTrailRawModel GetBasicAuditTrail(string objectType, string objectId, AuditTrailType auditTrailType,
            string reason = null)
        {
            return new AuditTrailRawModel
            {
                ObjectType = objectType,
                ObjectId = objectId,
                AuditType = auditTrailType.ToString("F"),
                Reason = reason,
                ChangeDateTime = DateTime.UtcNow,
                CheckSumVersion = _applicationContext.ConnectionInfo.ChecksumVersion,
                UserId = _applicationContext.UserName,
                Hsec = _applicationContext.Hsec
            };
        }

        /// <summary>
        /// Same stamping as GetBasicAuditTrail, but ObjectType is fixed to SAMPLE|ANALYSIS.
        /// ObjectId is "sample|analysis", or "sample|analysis|analyte" when analyteName is not
        /// null, which is the shape Search filters on and GetAnalysisPropertyName splits.
        /// </summary>
        public AuditTrailRawModel GetBasicAuditTrailAnalysis(string sampleId, string analysisId, string analyteName, AuditTrailType auditTrailType,
            string reason = null)
        {
            var auditTrail = new AuditTrailRawModel();
            auditTrail.ObjectType = "SAMPLE|ANALYSIS";
            auditTrail.ObjectId = analyteName == null
                ? $"{sampleId}|{analysisId}"
                : $"{sampleId}|{analysisId}|{analyteName}";
            auditTrail.Reason = reason;
            auditTrail.AuditType = auditTrailType.ToString("F");
            auditTrail.ChangeDateTime = DateTime.UtcNow;
            auditTrail.CheckSumVersion = _applicationContext.ConnectionInfo.ChecksumVersion;
            auditTrail.UserId = _applicationContext.UserName;
            auditTrail.Hsec = _applicationContext.Hsec;
            return auditTrail;
        }

        /// <summary>
        /// Labels a replicate row from its ObjectId. Example: "S1|PH|LEAD|2" with code "R1_X" gives
        /// "PH_LEAD_Replicate#2: R1_X". Any ObjectId without exactly four parts and a numeric
        /// fourth part gets "General: " before the code instead.
        /// </summary>
        private string GetReplicatePropertyName(string propertyName, string objectId)
        {
            var parts = objectId.Split('|');
            string replicatePart;
            if (parts.Length == 4 && int.TryParse(parts[3], out var replicateNumber))
            {
                replicatePart = $"Replicate#{replicateNumber}: {propertyName}";
            }
            else
            {
                replicatePart = $"General: {propertyName}";
            }

            // Take(3).Skip(1) keeps the analysis and analyte parts. Union is a set union, so a
            // part equal to another one, such as an analyte named like its analysis, appears only
            // once.
            return ConcatWith(parts.Take(3).Skip(1).Union(new[] {replicatePart}), '_');
        }

        /// <summary>
        /// Produces the generic label for a raw code, tried in this order: two exact names, the
        /// readable-phrase list, SamplePropertyNames.SpecialUserFriendlyNames, then decoding by
        /// underscore prefix. Codes with no underscore come back unchanged. Unknown prefixes give
        /// an empty string, which later passes in Search may replace.
        /// </summary>
        private string ParsePropertyName(string propertyName, string newValueText)
        {
            if (propertyName == "SampNo")
            {
                return "Sample number";
            }
            
            if(propertyName == "PersistedState")
            {
                return "Persisted State";
            }

            if (_webFriendlyParameters.Any(x => propertyName.Contains(x)))
            {
                return propertyName;
            }

            if (SamplePropertyNames.SpecialUserFriendlyNames.ContainsKey(propertyName))
            {
                return SamplePropertyNames.SpecialUserFriendlyNames[propertyName];
            }

            var parts = propertyName.Split('_');
            if (parts.Length < 2)
            {
                return propertyName;
            }

            var firstPart = parts[0].ToLower();
            switch (firstPart)
            {
                // SH codes drop the first two parts and title-case the rest: "SH_ABCD_LAB_NOTE"
                // gives "Lab note". With only two parts the result is empty.
                case "sh":
                    return ConcatWith(parts.Skip(2), ' ', true);
                case "ct":
                    return parts[1] + ": Analysis comments";
                case "ah":
                    string changedItemName = string.Empty;
                    string idPrefix = string.Empty;
                    // Known suffixes set both the label and idPrefix, the part removed from the
                    // output. For example, "AH_PH_ASTA" keeps "PH" and gives "PH: Analysis
                    // status".
                    var suffix = parts.Last().ToLower();
                    switch (suffix)
                    {
                        case "asta":
                            idPrefix = "ASTA";
                            changedItemName = "Analysis status";
                            break;
                        case "auser":
                            idPrefix = "AUSER";
                            changedItemName = "Analyst initials";
                            break;
                        case "ausr":
                            idPrefix = "AUSR";
                            changedItemName = "Analyst initials";
                            break;
                        case "astd":
                            idPrefix = "ASTD";
                            changedItemName = "Analysis start date";
                            break;
                        case "aend":
                            idPrefix = "AEND";
                            changedItemName = "Analysis end date";
                            break;
                        case "avda":
                            idPrefix = "AVDA";
                            changedItemName = "Validation date";
                            break;
                        case "avus":
                            idPrefix = "AVUS";
                            changedItemName = "Validated by";
                            break;
                        case "assa":
                            idPrefix = "ASSA";
                            changedItemName = "Assigned analyst";
                            break;
                        case "assi":
                            idPrefix = "ASSI";
                            changedItemName = "Assigned instrument";
                            break;
                        case "adud":
                            idPrefix = "ADUD";
                            changedItemName = "Analysis due date";
                            break;
                        case "aprc":
                            idPrefix = "APRC";
                            changedItemName = "Analysis price";
                            break;
                        case "qbat":
                            idPrefix = "QBAT";
                            changedItemName = "Batched for QA";
                            break;
                        case "adut":
                            idPrefix = "ADUT";
                            changedItemName = "Analysis due time";
                            break;
                        default:
                            // For an unknown suffix, idPrefix stays empty and the remaining parts
                            // are joined and tested as an analysis type. A narrative analysis
                            // gives "Narrative result"; anything else uses the row's new value
                            // text as the label.
                            if (ConcatWith(parts.Except(new string[] { "AH" }), '_').TrimEnd(' ').ToAnalysisType() == AnalysisType.Narrative)
                            {
                                changedItemName = "Narrative result";
                            }
                            else
                            {
                                changedItemName = newValueText;
                            }
                            break;
                    }

                    // Except is a set difference, so besides AH and the suffix it also drops
                    // repeated parts. It compares case-sensitively, so a lowercase ah part stays
                    // in the output.
                    return ConcatWith(parts.Except(new string[] { "AH", idPrefix }), '_').TrimEnd(' ') + ": " + changedItemName;
                case "cm":
                    // Only the SCMT comment code gets a label; other CM codes yield an empty
                    // string.
                    if (parts[1].ToLower() != "scmt")
                    {
                        return string.Empty;
                    }

                    return "Sample comments";
                case "r1":
                    // "R1_PH_LEAD" gives "PH_LEAD: Result". Some wording here differs from
                    // GetAnalysisPropertyName, whose label replaces this one for analysis rows
                    // when it returns one.
                    return ConcatWith(parts.Skip(1), '_') + ": Result";
                case "r2":
                    return ConcatWith(parts.Skip(1), '_') + ": Second result";
                case "rr":
                    return ConcatWith(parts.Skip(1), '_') + ": Raw result";
                case "rq":
                    return ConcatWith(parts.Skip(1), '_') + ": Qualifier";
                case "rm":
                    return ConcatWith(parts.Skip(1), '_') + ": MDL";
                case "rp":
                    return ConcatWith(parts.Skip(1), '_') + ": PQL";
                case "ru":
                    return ConcatWith(parts.Skip(1), '_') + ": Unit";
                case "rd":
                    return ConcatWith(parts.Skip(1), '_') + ": Dil. factor";
                case "ra":
                    return ConcatWith(parts.Skip(1), '_') + ": Analyst initials";
                case "rs":
                    return ConcatWith(parts.Skip(1), '_') + ": Analysis started";
                case "re":
                    return ConcatWith(parts.Skip(1), '_') + ": Analysis ended";
                case "rf":
                    return ConcatWith(parts.Skip(1), '_') + ": Result method";
                case "us":
                    // "US_US4_LAB_NOTE" gives "User field 4: Lab note". A second part that is not
                    // US followed by digits gives an empty string.
                    var usRegex = new Regex(@"^US[0-9]+$");
                    if (!usRegex.IsMatch(parts[1]))
                    {
                        return string.Empty;
                    }

                    return "User field " + parts[1].Substring(2) + ": " + ConcatWith(parts.Skip(2), ' ', true);
                case "pt":
                    // Training and qualifier codes use only the last part.
                    return "Personnel training: " + parts.Last();
                case "aq":
                    return "Analysis/Analyte qualifier: " + parts.Last();
                case "ps":
                    // Only the PSCMT column is named here. Other PS codes stay empty unless the
                    // column alias pass in Search finds a field for them.
                    suffix = parts[1].ToLower();
                    switch (suffix)
                    {
                        case "pscmt":
                            return "Comments";
                    }

                    return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Joins parts with symbol, returning an empty string for null or empty input and the sole
        /// part for a single one. With toTitleCase, every part is lowercased and only the first
        /// character of the first part is raised, so ["LAB","NOTE"] with ' ' gives "Lab note".
        /// </summary>
        private string ConcatWith(IEnumerable<string> stringParts, char symbol, bool toTitleCase = false)
        {
            if (stringParts == null || !stringParts.Any())
            {
                return string.Empty;
            }

            var parts = stringParts.ToList();

            if (toTitleCase)
            {
                parts = parts.Select(part => part.ToLower()).ToList();
                parts[0] = parts[0].Substring(0, 1).ToUpper() + parts[0].Substring(1);
            }

            return parts.Count < 2 ? parts[0] : parts.Aggregate((first, second) => $"{first}{symbol}{second}");
        }
    }
}
