namespace Priletor.Online.Models
{
    /// <summary>
    /// Represent a view model of single sample in sample details sync table
    /// </summary>
    public class SampleDetailsResultModel : TotalResultModel<SampleDetailsSpecModel>
    {
    }

    /// <summary>
    /// Represent a view model of sample's specification in sample details sync table
    /// </summary>
    public class SampleDetailsSpecModel : TotalSpecModel
    {
    }
}
