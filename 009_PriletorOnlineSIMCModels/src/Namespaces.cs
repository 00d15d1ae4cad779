// Sub-namespaces of the SIMC models that the model files (Interfaces, Helpers, Message) and 002
// AnalysisLogic (ResultMdls) import. No type of them is used, so they are declared empty.
namespace Priletor.Online.SIMC.Models.Interfaces { }
namespace Priletor.Online.SIMC.Models.Helpers { }
namespace Priletor.Online.SIMC.Models.Message { }
namespace Priletor.Online.SIMC.Models.ResultMdls { }
