namespace Priletor.Online.Models
{
    /// <summary>
    /// System manager options the mobile clients read when they synchronise.
    /// </summary>
    public class SyncSettingsModel
    {
        /// <summary>
        /// LOGIN_DEPT option: the department new samples get, or PROMPT to ask for one.
        /// </summary>
        public string LoginDept { get; set; }
    }
}
