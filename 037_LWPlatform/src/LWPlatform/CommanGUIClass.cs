/*
 * Finds the vertical position just below the lowest control in a container, scaling each control
 * from ScreenHeight to screenHt.
 */
using System;
using System.Windows.Forms;

namespace LWPlatform
{
    class CommanGUIClass
    {
        private const int n_ConstDist = 10;

        /// <summary>
        /// To the get Location of next state drawn
        /// </summary>
        internal int GetNextStateLocation(Control TabToolBox, int ScreenHeight, int screenHt)
        {
            int iLocation = 0;
            try
            {
                foreach (Control cntrl in TabToolBox.Controls)
                {
                    // For example, Y=100, Height=40, ScreenHeight=800, screenHt=600 gives
                    // 75+30+10=115. Each term truncates separately, and no controls yields 0.
                    int iProbableLocation = (cntrl.Location.Y * screenHt) / (ScreenHeight) +
                        (cntrl.Height * screenHt) / (ScreenHeight) + n_ConstDist;
                    if (iLocation < iProbableLocation)
                        iLocation = iProbableLocation;
                }
            }
            catch (Exception oException)
            {
                LWErrorHandler.LogErrorToFile(oException,Error.SECURITY_LEVEL.M.ToString(),Error.LOG_TYPE.F.ToString());  
            }
            return iLocation;
        }
    }
}
