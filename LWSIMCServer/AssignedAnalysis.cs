using System;
using System.Collections.Generic;
using System.Linq;

namespace LWSIMCServer
{
    /// <summary>
    /// The engines' view of an analysis assigned to a SIMC sample. Values are read from and written
    /// to the analysis of the document; Analytes lists its component analytes. AnalysisTriggerList
    /// holds the analysis codes whose results feed this analysis' calculation: the database load
    /// fills it, a document read from XML leaves it empty.
    /// </summary>
    public class AssignedAnalysis
    {
        private string loadedState;

        public AssignedAnalysis(Priletor.Online.SIMC.Models.AssignedAnalysis theAnalysis)
        {
            TheAnalysis = theAnalysis;
            Analytes = new List<ComponentAnalyte>();
            if (theAnalysis.Analytes != null)
            {
                Analytes.AddRange(theAnalysis.Analytes.Select(analyte => new ComponentAnalyte(analyte, theAnalysis.AnalysisCode)));
            }
            AnalysisTriggerList = new List<string>();
            loadedState = State;
        }

        internal Priletor.Online.SIMC.Models.AssignedAnalysis TheAnalysis { get; private set; }

        public string AnalysisCode
        {
            get { return TheAnalysis.AnalysisCode; }
        }

        public string StudyGroupCode
        {
            get { return TheAnalysis.StudyGroupCode; }
        }

        public double Price
        {
            get { return TheAnalysis.Price; }
            set { TheAnalysis.Price = value; }
        }

        public int Status
        {
            get { return TheAnalysis.Status; }
            set { TheAnalysis.Status = value; }
        }

        public DateTime ValDate
        {
            get { return TheAnalysis.ValDate; }
            set { TheAnalysis.ValDate = value; }
        }

        public string Validator
        {
            get { return TheAnalysis.Validator; }
            set { TheAnalysis.Validator = value; }
        }

        public bool IsCalcTarget
        {
            get { return TheAnalysis.IsCalcTarget; }
        }

        public bool IsCalcTrigger
        {
            get { return TheAnalysis.IsCalcTrigger; }
        }

        public bool IsXLCalcTarget
        {
            get { return TheAnalysis.IsXLCalcTarget; }
        }

        public bool IsXLCalcTrigger
        {
            get { return TheAnalysis.IsXLCalcTrigger; }
        }

        public List<string> AnalysisTriggerList { get; private set; }

        public List<ComponentAnalyte> Analytes { get; private set; }

        /// <summary>
        /// True when the status or the validation differ from the values last loaded or saved.
        /// </summary>
        internal bool IsChanged
        {
            get { return State != loadedState; }
        }

        internal void AcceptChanges()
        {
            loadedState = State;
        }

        private string State
        {
            get { return string.Join("|", Status, ValDate.Ticks, Validator); }
        }
    }
}
