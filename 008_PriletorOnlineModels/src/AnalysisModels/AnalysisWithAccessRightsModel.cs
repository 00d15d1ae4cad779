/*
 * Extends AnalysisBaseModel with an EntityAccessRightsModel held in AccessRights.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisWithAccessRightsModel : AnalysisBaseModel
    {
        public EntityAccessRightsModel AccessRights { get; set; }
    }
}
