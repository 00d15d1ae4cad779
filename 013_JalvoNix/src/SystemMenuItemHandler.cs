/*
 * Turns a menu item name chosen in the UI into an action, which is mostly opening a modal dialog.
 * It also maps the same names to privilege code strings. HandleSystemMenuItem matches the name
 * string, converts it to a SystemMenuItems value and hands it to LaunchGUI, which builds the
 * matching form and blocks on ShowDialog until the form closes. AppVersion and TheConnection are
 * shared static state, read only when the about box is built, so callers set them before
 * dispatching. GetPrivilegeFor and GetSystemMenuItems work on the same names without opening
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LWPlatform;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
    public class SystemMenuItemHandler
    {
        /// <summary>
        /// Passed to the about box, so set it before an About_PRILETOR or Configure_License choice
        /// is handled.
        /// </summary>
        public static string AppVersion = "";

        /// <summary>
        /// Database handed to the about box along with AppVersion. It stays null until a caller
        /// assigns it, and it is read only when the about box is created.
        /// </summary>
        public static Database TheConnection;

        /// <summary>
        /// Processes a menu selection from one of the controls that allows users to select from a list contained in a dropdown or combobox.
        /// Lookup all of the menu items based on the record selected and then pass that menu item name here.
        /// </summary>
        /// <param name="menuItemName"></param>
        public static void HandleSystemMenuItem(string menuItemName)
        {
            // Null or empty names do nothing. So does any name not listed below, since the switch
            // has no default branch.
            if (!String.IsNullOrEmpty(menuItemName))
            {
                // Matching is exact and case-sensitive, so "help" opens nothing. Each recognised
                // string is turned into the enum value of the same name before LaunchGUI is
                // called, and the string itself is not passed on.
                switch (menuItemName)
                {
                    case "Configure_MenuAndToolbar":
                        {
                            LaunchGUI(SystemMenuItems.Configure_MenuAndToolbar);
                        }

                        break;
                    case "Assign_MenuAndToolbar":
                        {
                            LaunchGUI(SystemMenuItems.Assign_MenuAndToolbar);
                        }

                        break;
                    case "Object_Publisher":
                        {
                            LaunchGUI(SystemMenuItems.Object_Publisher);
                        }

                        break;
                    case "Workflow_Architect":
                        {
                            LaunchGUI(SystemMenuItems.Workflow_Architect);
                        }

                        break;
                    case "Audit_Trail_Config":
                        {
                            LaunchGUI(SystemMenuItems.Audit_Trail_Config);
                        }
                        break;
                    case "Message_Queue_Config":
                        {
                            LaunchGUI(SystemMenuItems.Message_Queue_Config);
                        }
                        break;
                    case "Audit_Trail":
                        {
                            LaunchGUI(SystemMenuItems.Audit_Trail);
                        }
                        break;
                    case "Error_Log":
                        {
                            LaunchGUI(SystemMenuItems.Error_Log);
                        }
                        break;
                    case "MyPreferences":
                        {
                            LaunchGUI(SystemMenuItems.MyPreferences);
                        }
                        break;
                    case "SampleLogin_DateTime_Settings":
                        {
                        }
                        break;
                    case "Help":
                        {
                            LaunchGUI(SystemMenuItems.Help);
                        }
                        break;
                    case "About_PRILETOR":
                        {
                            LaunchGUI(SystemMenuItems.About_PRILETOR);
                        }
                        break;
                    case "Configure_EmailServer":
                        {
                            LaunchGUI(SystemMenuItems.Configure_EmailServer);
                        }
                        break;
                    case "Send_Email":
                        {
                            LaunchGUI(SystemMenuItems.Send_Email);
                        }
                        break;
                    case "Change_Password":
                        {
                            LaunchGUI(SystemMenuItems.Change_Password);
                        }
                        break;
                    case "Configure_License":
                        {
                            LaunchGUI(SystemMenuItems.About_PRILETOR);
                        }
                        break;
                    case "Audit_Trail_ChecksumViewer":
                        {
                            LaunchGUI(SystemMenuItems.Audit_Trail_ChecksumViewer);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Creates a new form on every call and shows it with ShowDialog. The calling thread waits
        /// until the user closes the dialog, so two of these dialogs are never opened from one
        /// call.
        /// </summary>
        private static void LaunchGUI(SystemMenuItems menuItemName)
        {
            switch (menuItemName)
            {
                case SystemMenuItems.Workflow_Architect:
                    ConfigureTransitions configureTransitions = new ConfigureTransitions();
                    configureTransitions.ShowDialog();
                    break;
                case SystemMenuItems.Audit_Trail_Config:
                    LWAuditConfig auditConfig = new LWAuditConfig();
                    auditConfig.ShowDialog();
                    break;
                case SystemMenuItems.Message_Queue_Config:
                    MessageConfig messageConfig = new MessageConfig();
                    messageConfig.ShowDialog();
                    break;
                case SystemMenuItems.Audit_Trail:
                    AuditTrailViewer auditTrailViewer = new AuditTrailViewer();
                    auditTrailViewer.ShowDialog();
                    break;
                case SystemMenuItems.Error_Log:
                    ErrorViewer errorViewer = new ErrorViewer();
                    errorViewer.ShowDialog();
                    break;
                case SystemMenuItems.Help:
                    // Help is not a form here. It goes through LWHelpIntegrator with a zero window
                    // handle and a fixed help map entry.
                    LWHelpIntegrator.ShowHelp(IntPtr.Zero, LWHelpMapEnumerator.LWDesktop_Priletor_Dektop6_0);
                    break;
                case SystemMenuItems.About_PRILETOR:
                    // AppVersion and TheConnection are read at this moment, not earlier. A change
                    // to either shows up the next time the about box opens.
                    AboutBoxForm aboutBox = new AboutBoxForm(AppVersion, TheConnection);
                    aboutBox.ShowDialog();
                    break;
                case SystemMenuItems.Configure_EmailServer:
                    frmEmailServerConfig emailServerConfig = new frmEmailServerConfig();
                    emailServerConfig.ShowDialog();
                    break;
                case SystemMenuItems.Send_Email:
                    frmSendMail sendMail = new frmSendMail();
                    sendMail.ShowDialog();
                    break;
                case SystemMenuItems.Change_Password:
                    // The form receives whatever LogonInfo holds for the user's initials and
                    // database name at the time of the click.
                    ChangePasswordForm changePasswordForm = new ChangePasswordForm(LogonInfo.UserInitials, LogonInfo.DatabaseName);
                    changePasswordForm.ShowDialog();
                    break;
                case SystemMenuItems.Configure_License:
                    MessageBox.Show("Test");
                    break;
                case SystemMenuItems.Audit_Trail_ChecksumViewer:
                    AuditChecksumViewer checksumViewer = new AuditChecksumViewer();
                    checksumViewer.ShowDialog();
                    break;
            }
        }

        /// <summary>
        /// Lists the names declared in SystemMenuItems. Unlike the other members it is an instance
        /// method, so a SystemMenuItemHandler object is needed to call it.
        /// </summary>
        public List<string> GetSystemMenuItems()
        {
            List<string> arrSys = new List<string>();

            // Type.GetType with a namespace-qualified name that has no assembly part only searches
            // the calling assembly and the core library. If the enum were not found there, it
            // would return null and Enum.GetNames would throw ArgumentNullException. The names
            // come back ordered by their underlying enum values.
            var menuItems = Enum.GetNames(System.Type.GetType("JalvoNix.SystemMenuItems"));

            // Copies each name in order into a new list, so the caller owns the list and can
            // change it without touching the enum.
            for (int i = 0; i < menuItems.Length; i++)
            {
                arrSys.Add(menuItems[i]);
            }
            return arrSys;
        }

        /// <summary>
        /// Maps a menu item name to the privilege code that guards it. Names that need no
        /// privilege, unknown names, null and empty all yield an empty string, so a caller cannot
        /// tell these cases apart from the result alone.
        /// </summary>
        public static string GetPrivilegeFor(string sysItem)
        {
            if (!String.IsNullOrEmpty(sysItem))
            {
                switch (sysItem)
                {
                    // Several names share a code. Both menu-and-toolbar choices return
                    // SYS_CONFIGMENU, and Configure_EmailServer and Send_Email both return
                    // SET_EMAIL_SERVER, so one grant covers each pair. For example,
                    // GetPrivilegeFor("Send_Email") returns "SET_EMAIL_SERVER".
                    case "Configure_MenuAndToolbar":
                        return "SYS_CONFIGMENU";
                    case "Assign_MenuAndToolbar":
                        return "SYS_CONFIGMENU";
                    case "Object_Publisher":
                        return "APPROVE_PRIV";
                    case "Workflow_Architect":
                        return "WORKFLOW_PRIV";
                    case "Audit_Trail_Config":
                        return "";
                    case "Message_Queue_Config":
                        return "";
                    case "Audit_Trail":
                        return "AUDIT_PRIV";
                    case "Error_Log":
                        return "";
                    case "MyPreferences":
                        return "USR_CONFIGMENU";
                    case "Help":
                        return "";
                    case "About_PRILETOR":
                        return "";
                    case "Configure_EmailServer":
                        return "SET_EMAIL_SERVER";
                    case "Send_Email":
                        return "SET_EMAIL_SERVER";
                    case "Change_Password":
                        return "CHANGEPASSWORD";
                    case "Audit_Trail_ChecksumViewer":
                        return "AUDIT_CHKSUMVIEW";
                }
            }
            // Reached for null, empty or unmatched names, for example "Configure_License" or
            // "SampleLogin_DateTime_Settings", which have no case in this switch.
            return "";
        }
    }
}
