using System.Collections.Generic;
using System.Linq;
using Priletor.Online.SIMC.Models;

namespace LWSIMCServer
{
    /// <summary>
    /// The engines' view of a SIMC sample: the fields they read, the sample price they write, and
    /// its assigned analyses. Every value is that of the sample read from the document.
    /// </summary>
    public class Sample
    {
        private readonly Priletor.Online.SIMC.Models.Sample theSample;

        public Sample(Priletor.Online.SIMC.Models.Sample theSample)
        {
            this.theSample = theSample;
            Analyses = new AssignedAnalyses(theSample);
        }

        public string SampNo
        {
            get { return theSample.SampNo; }
        }

        public string LocCode
        {
            get { return theSample.LocCode; }
        }

        public string PriceList
        {
            get { return theSample.PriceList; }
        }

        public double BillRate
        {
            get { return theSample.BillRate; }
        }

        public bool PriceBySample
        {
            get { return theSample.PriceBySample; }
        }

        public bool SamplePriceIsSet
        {
            get { return theSample.SamplePriceIsSet; }
        }

        public double SamplePrice
        {
            get { return theSample.SamplePrice; }
            set { theSample.SamplePrice = value; }
        }

        public AssignedAnalyses Analyses { get; private set; }
    }

    /// <summary>
    /// The analyses among a sample's ASSIGNEDANALYSES items, and the study groups listed there.
    /// </summary>
    public class AssignedAnalyses : List<AssignedAnalysis>
    {
        private readonly Priletor.Online.SIMC.Models.Sample theSample;

        public AssignedAnalyses(Priletor.Online.SIMC.Models.Sample theSample)
        {
            this.theSample = theSample;
            AddRange(Items.OfType<Priletor.Online.SIMC.Models.AssignedAnalysis>().Select(analysis => new AssignedAnalysis(analysis)));
        }

        private IEnumerable<object> Items
        {
            get { return theSample.Analyses ?? new object[0]; }
        }

        public IEnumerable<AssignedStudyGroup> TheAssignedStudyGroups
        {
            get { return Items.OfType<AssignedStudyGroups>().Where(groups => groups.Items != null).SelectMany(groups => groups.Items); }
        }
    }
}
