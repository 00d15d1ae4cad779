using Priletor.Online.Common.Utils;

namespace Priletor.Online.Data.Service.Utils
{
    /// <summary>
    /// Job outcome codes 1 to 3, each titled by its own name; 0 is unnamed.
    /// </summary>
    public enum StatusJob
    {
        [TitleAttribute("Success")]
        Success = 1,

        [TitleAttribute("Error")]
        Error = 2,

        [TitleAttribute("InProgress")]
        InProgress = 3
    }
}
