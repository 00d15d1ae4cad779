using System;
using System.Collections.Generic;
using Priletor.Online.SIMC.Models;

namespace LWSIMCServer
{
    /// <summary>
    /// The engines' view of one result of a component analyte. ACode and AnlName name the analysis
    /// and analyte it belongs to. IsDirty marks a result whose value an engine has to (re)compute;
    /// SaveChangesToDatabase writes it, and any result whose value, MDL or violation changed.
    /// </summary>
    public class ComponentResult
    {
        private string loadedState;

        public ComponentResult(Priletor.Online.SIMC.Models.ComponentResult theResult, string aCode, string anlName)
        {
            TheResult = theResult;
            ACode = aCode;
            AnlName = anlName;
            loadedState = State;
        }

        internal Priletor.Online.SIMC.Models.ComponentResult TheResult { get; private set; }

        public string ACode { get; private set; }

        public string AnlName { get; private set; }

        public bool IsDirty { get; set; }

        public string Result
        {
            get { return TheResult.Result; }
            set { TheResult.Result = value; }
        }

        public string MDL
        {
            get { return TheResult.MDL; }
            set { TheResult.MDL = value; }
        }

        public int VIOLType
        {
            get { return TheResult.VIOLType; }
            set { TheResult.VIOLType = value; }
        }

        public string VIOLValue
        {
            get { return TheResult.VIOLValue; }
            set { TheResult.VIOLValue = value; }
        }

        public DateTime VIOLDate
        {
            get { return TheResult.VIOLDate; }
            set { TheResult.VIOLDate = value; }
        }

        public string VIOLUser
        {
            get { return TheResult.VIOLUser; }
            set { TheResult.VIOLUser = value; }
        }

        public DateTime RModDate
        {
            get { return TheResult.RModDate; }
            set { TheResult.RModDate = value; }
        }

        public string RModUser
        {
            get { return TheResult.RModUser; }
            set { TheResult.RModUser = value; }
        }

        public int ReplNum
        {
            get { return TheResult.ReplNum; }
        }

        public string ResultPart
        {
            get { return TheResult.ResultPart; }
        }

        /// <summary>
        /// The specification limits that apply to this result.
        /// </summary>
        public IEnumerable<ResultSpec> TheResultSpecs
        {
            get { return TheResult.ResultSpecs ?? new ResultSpec[0]; }
        }

        internal bool IsChanged
        {
            get { return IsDirty || State != loadedState; }
        }

        internal void AcceptChanges()
        {
            IsDirty = false;
            loadedState = State;
        }

        private string State
        {
            get { return string.Join("|", Result, MDL, VIOLType, VIOLValue, VIOLDate.Ticks, VIOLUser, RModDate.Ticks); }
        }
    }
}
