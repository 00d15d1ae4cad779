/*
 * Holds a result entry template: its name, audit fields, state and version, and the option flags.
 * It also holds the header item lists for samples, sorting, analyses and results, the extra
 * analyses, departments, groups and users, and the NotExistingAnalyses and NotExistingUserFields
 * string lists.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Models.AnalysisModels;

namespace Priletor.Online.Models
{
    public class ResultEntryTemplateModel
    {
        public string Name { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// ModifiedDate may be null, unlike CreatedDate.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }

        public string CurrentState { get; set; }

        public int Version { get; set; }
        /// <summary>
        /// The setter is private, so code outside this class can only read this value.
        /// </summary>
        public string RawConfigurationXml { get; private set; }

        # region Filters

        public bool SamplesDown { get; set; }

        public bool DisplayTestStats { get; set; }

        public bool AddUnselectedTests { get; set; }

        public bool AllowRawResultManualEntry { get; set; }

        public bool AddAnalysesForSamples { get; set; }

        public bool IsDefault { get; set; }
        # endregion

        public List<ResultEntryHeaderItem> SampleHeaderItems { get; set; }

        public List<ResultEntryHeaderItem> SampleSortItems { get; set; }

        public List<ResultEntryHeaderItem> AnalysesHeaderItems { get; set; }


        public List<ResultEntryHeaderItem> ExtraAnalysesItems { get; set; }

        public List<ResultEntryHeaderItem> SingleComponentResultItems { get; set; }

        public List<ResultEntryHeaderItem> MultipleComponentResultItems { get; set; }

        public List<AnalysisBaseModel> ExtraAnalyses { get; set; }

        public List<DepartmentModel> Departments { get; set; }

        public List<string> Groups { get; set; }

        public List<UserModel> Users { get; set; }


        public List<string> NotExistingAnalyses { get; set; }

        public List<string> NotExistingUserFields { get; set; }
        /// <summary>
        /// Initializes the six header item lists, ExtraAnalyses and Departments to empty lists.
        /// Groups, Users, NotExistingAnalyses and NotExistingUserFields stay null, so check them
        /// before use.
        /// </summary>
        public ResultEntryTemplateModel()
        {
            SampleHeaderItems = new List<ResultEntryHeaderItem>();
            SampleSortItems = new List<ResultEntryHeaderItem>();
            AnalysesHeaderItems = new List<ResultEntryHeaderItem>();
            ExtraAnalysesItems = new List<ResultEntryHeaderItem>();
            SingleComponentResultItems = new List<ResultEntryHeaderItem>();
            MultipleComponentResultItems = new List<ResultEntryHeaderItem>();
            ExtraAnalyses = new List<AnalysisBaseModel>();
            Departments = new List<DepartmentModel>();
        }
    }
}
