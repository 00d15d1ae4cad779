/*
 * Names three kinds of special information: analysis, location and sample.
 */
using System.Data.Common;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix.App_Forms
{
    #region SpecialInfo Class
    public enum SpecialInfoType
    {
        Analysis,
        Location,
        Sample
    }
   
    #endregion // SpecialInfo 
}
