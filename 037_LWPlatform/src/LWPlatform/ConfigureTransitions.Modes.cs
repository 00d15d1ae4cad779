/*
 * Declares edit/add mode enumerations for transitions, state masters and action masters, plus an
 * empty static constructor.
 */
namespace LWPlatform
{
using System.Windows.Forms;
using LWStateManagement;

public partial class ConfigureTransitions: Form
   {
#region CONSTANTS and ENUMERATIONS
      enum TRANSITIONMODE {EDIT, ADD};
      enum STATEMASTERMODE {EDIT, ADD};
      enum ACTIONMASTERMODE {EDIT, ADD};
#endregion CONSTANTS and ENUMERATIONS

static ConfigureTransitions()
{
}
   }
}
