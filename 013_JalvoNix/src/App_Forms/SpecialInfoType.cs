using System.Data.Common;
using System.Windows.Forms;
using LWDataServices;
using Microsoft.Practices.EnterpriseLibrary.Data;
using LWUtilityBLL;
using LWQueryParser;

namespace JalvoNix.App_Forms
{
    #region SpecialInfo Class
    /// <summary>
    /// Values are implicit from 0, so Analysis is 0, Location is 1 and Sample is 2.
    /// </summary>
    public enum SpecialInfoType
    {
        Analysis,
        Location,
        Sample
    }
   
    #endregion // SpecialInfo 
}
