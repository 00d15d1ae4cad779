/*
 * Restores a Windows form's saved size, position, window state and target monitor, captures those
 * values from a live form, and stores them per user in the URESOURCE table. SetContextInfo applies
 * saved values to a form. It picks a screen whose device name contains the saved name, or else the
 * primary screen. CalculateFormLocationAndSize reads a form back into a FormContext.
 * SaveApplicationContext and LoadApplicationContext write and read one text value per user and
 * application name in rows marked URVALUE 'CONTEXT'. AddQueryParameter binds each value by
 * position to the query's question marks.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
    public static class ApplicationContextHelper
    {
        public static void SetContextInfo(Form form, int formWidth, int formHeight, int formXLoc, int formYLoc, string formState, string screenName)
        {
            try
            {
                //size the form based upon saved values
                form.StartPosition = FormStartPosition.Manual;
                // The saved size is first raised to the form's MinimumSize. For example, a saved
                // width of 300 with a minimum of 400 gives 400, and a saved width of 0 also gives
                // 400.
                form.Width = Math.Max(formWidth, form.MinimumSize.Width);
                form.Height = Math.Max(formHeight, form.MinimumSize.Height);

                //check for multiple screens and determine desired target screen or use the default
                Screen screen = null;
                bool selectedScreenAvailable = false;

                // Every DeviceName contains the empty string, so a null or empty name selects the
                // first screen in AllScreens and counts as a selected screen.
                if (screenName == null) { screenName = string.Empty; }

                // Matching is by substring, so a stripped name from GetScreenName such as
                // "DISPLAY2" still matches the raw device name "\\.\DISPLAY2". The first matching
                // screen wins.
                if (Screen.AllScreens.Where(x => x.DeviceName.Contains(screenName)) != null &&
                    Screen.AllScreens.Where(x => x.DeviceName.Contains(screenName)).Count() > 0)
                {
                    screen = Screen.AllScreens.Where(x => x.DeviceName.Contains(screenName)).FirstOrDefault();
                    selectedScreenAvailable = true;
                }
                else if (Screen.AllScreens.Where(x => x.Primary).ToList() != null)
                {
                    // Falling back to the primary screen leaves selectedScreenAvailable false, so
                    // the saved position is ignored below and the form opens maximized.
                    if (Screen.AllScreens.Where(x => x.Primary).ToList().Count() > 0)
                    {
                        screen = Screen.AllScreens.Where(x => x.Primary).FirstOrDefault();
                    }
                }

                //verify width and height are within work area limits else resize with location and screen state adjustments
                if (form.Width <= 0 || screen.WorkingArea.Width < form.Width)
                {
                    // A form is shrunk here only when the working area is narrower than its
                    // minimum width. A form that is wider than a working area which still fits the
                    // minimum keeps its width until a maximizing branch below clamps it.
                    if (screen.WorkingArea.Width < form.MinimumSize.Width) { form.Width = screen.WorkingArea.Width; }
                    else if (form.Width < form.MinimumSize.Width) { form.Width = form.MinimumSize.Width; }
                }

                if (form.Height <= 0 || screen.WorkingArea.Height < form.Height)
                {
                    if (screen.WorkingArea.Height < form.MinimumSize.Height) { form.Height = screen.WorkingArea.Height; }
                    else if (form.Height < form.MinimumSize.Height) { form.Height = form.MinimumSize.Height; }
                }

                //place and/or size the form based upon saved values
                if (formXLoc >= 0 && formYLoc >= 0)
                {
                    // A saved position is honoured only when both coordinates are nonnegative and
                    // the saved screen was matched. Every other case puts the form at the
                    // working-area origin, maximized.
                    if (selectedScreenAvailable)
                    {
                        // Only the right edge is checked, and it uses the saved width rather than
                        // the adjusted form width. For example, a working area at X 1920 with
                        // width 1920 ends at 3840; a saved X of 3000 with width 800 ends at 3800,
                        // so the saved location is kept.
                        if (screen.WorkingArea.X + screen.WorkingArea.Width >= formXLoc + formWidth)
                        {
                            form.Location = new System.Drawing.Point(formXLoc, formYLoc);
                            form.WindowState = GetFormState(formState);
                        }
                        else
                        {
                            // The normal-state size is clamped to the working area as well, so the
                            // form still fits the screen after it leaves the maximized state.
                            form.Location = new System.Drawing.Point(screen.WorkingArea.X, screen.WorkingArea.Y);
                            form.WindowState = FormWindowState.Maximized;
                            //check for larger dimensions
                            if ((form.Width > screen.WorkingArea.Width) || (form.Height > screen.WorkingArea.Height))
                            {
                                form.Width = screen.WorkingArea.Width;
                                form.Height = screen.WorkingArea.Height;
                            }
                        }
                    }
                    else
                    {
                        form.Location = new System.Drawing.Point(screen.WorkingArea.X, screen.WorkingArea.Y);
                        form.WindowState = FormWindowState.Maximized;
                        //check for larger dimensions
                        if ((form.Width > screen.WorkingArea.Width) || (form.Height > screen.WorkingArea.Height))
                        {
                            form.Width = screen.WorkingArea.Width;
                            form.Height = screen.WorkingArea.Height;
                        }
                    }
                }
                else
                {
                    form.Location = new System.Drawing.Point(screen.WorkingArea.X, screen.WorkingArea.Y);
                    form.WindowState = FormWindowState.Maximized;
                    //check for larger dimensions
                    if ((form.Width > screen.WorkingArea.Width) || (form.Height > screen.WorkingArea.Height))
                    {
                        form.Width = screen.WorkingArea.Width;
                        form.Height = screen.WorkingArea.Height;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a FormContext from the live form for saving; ScreenName and FormState are left
        /// unset here. Negative coordinates are clamped to 0. For a maximized form, the size
        /// becomes the working area of the screen matched by the form's own stripped device name. X
        /// is raised to at least the working-area X, and Y is left as clamped.
        /// </summary>
        public static FormContext CalculateFormLocationAndSize(Form form)
        {
            //get form values
            FormContext formContext = new FormContext();

            //get screen name to use in resetting switches
            string screenName = GetScreenName(form);

            // adjust to and use the current screen position and size
            formContext.Height = form.Height;
            formContext.Width = form.Width;
            formContext.XPos = form.Location.X;
            formContext.YPos = form.Location.Y;

            // For example, a window at X -8 is stored as 0, so that SetContextInfo treats the
            // position as usable.
            if (formContext.XPos < 0) { formContext.XPos = 0; }
            if (formContext.YPos < 0) { formContext.YPos = 0; }

            if (form.WindowState == FormWindowState.Maximized)
            {
                //check for multiple screens and determine desired target screen or use the default
                Screen screen = null;

                if (Screen.AllScreens.Where(x => x.DeviceName.Contains(screenName)) != null &&
                    Screen.AllScreens.Where(x => x.DeviceName.Contains(screenName)).Count() > 0)
                {
                    screen = Screen.AllScreens.Where(x => x.DeviceName.Contains(screenName)).FirstOrDefault();
                }
                else if (Screen.AllScreens.Where(x => x.Primary).ToList() != null)
                {
                    if (Screen.AllScreens.Where(x => x.Primary).ToList().Count() > 0)
                    {
                        screen = Screen.AllScreens.Where(x => x.Primary).FirstOrDefault();
                    }
                }

                // adjust to and use the current screen position and size
                formContext.Height = screen.WorkingArea.Height;
                formContext.Width = screen.WorkingArea.Width;
                if (formContext.XPos < screen.WorkingArea.X) { formContext.XPos = screen.WorkingArea.X; }
            }

            return formContext;
        }

        /// <summary>
        /// Screen.GetBounds returns the bounds of the screen that contains the point, or the
        /// nearest one. The Contains test is therefore false when the point lies off every display.
        /// </summary>
        public static bool IsScreenLocationValid(System.Drawing.Point location)
        {
            return Screen.GetBounds(location).Contains(location);
        }

        /// <summary>
        /// Case-insensitive through ToUpperInvariant; any text other than the two listed cases
        /// yields Normal.
        /// </summary>
        public static FormWindowState GetFormState(string savedFormState)
        {
            FormWindowState formFormWindowState = FormWindowState.Normal;
            switch (savedFormState.ToUpperInvariant())
            {
                case "MAXIMIZED":
                    formFormWindowState = FormWindowState.Maximized;
                    break;
                case "MINIMIZED":
                    formFormWindowState = FormWindowState.Maximized;
                    break;
                default:
                    formFormWindowState = FormWindowState.Normal;
                    break;
            }
            return formFormWindowState;
        }

        public static string GetScreenName(Form form)
        {
            // Backslashes and dots are removed, so "\\.\DISPLAY1" becomes "DISPLAY1".
            // SetContextInfo later matches this against raw device names with Contains.
            return Screen.FromControl(form).DeviceName.Replace(@"\", "").Replace(".", "");
        }

        /// <summary>
        /// Inserts or updates the row for the current user and application name. It first counts
        /// the matching rows, then chooses INSERT when the count is zero and UPDATE otherwise,
        /// including when the count comes back null or empty.
        /// </summary>
        public static void SaveApplicationContext(
            Database connection, string applicationName, string applicationContext)
        {
            StringBuilder query = new StringBuilder();

            try
            {

                query.Append("SELECT COUNT(UNUMBER) FROM URESOURCE WHERE UNUMBER = " + LWPlatform.LogonInfo.UserID.ToString() +
                             " AND URTYPE = ? AND URVALUE = 'CONTEXT'");

                System.Data.Common.DbCommand countCommand = connection.GetSqlStringCommand(
                    CommonFunctions.GetCommandString(query.ToString(), LWPlatform.LogonInfo.DatabaseType));
                // The single question mark binds URTYPE to the application name; a null name is
                // stored and matched as an empty string.
                AddQueryParameter(countCommand, applicationName ?? string.Empty);

                object count = connection.ExecuteScalar(countCommand);
                bool insertContext = false;
                if (!string.IsNullOrEmpty(Convert.ToString(count)) && Convert.ToInt32(Convert.ToString(count)) <= 0)
                {
                    insertContext = true;
                    // Clearing and reusing the same builder means LASTSQL shows whichever
                    // statement was being built when the failure occurred.
                    query.Length = 0;
                    query.Append("INSERT INTO URESOURCE (UNUMBER, URTYPE, URVALUE, UMODDATE, HSEC, URDATA) VALUES (");
                    query.Append("'" + LWPlatform.LogonInfo.UserID.ToString() + "', ?, 'CONTEXT', " + CommonFunctions.QueryDateTime(DateTime.Now, LWPlatform.LogonInfo.DatabaseType) + "," + LWPlatform.LogonInfo.HSec.ToString() + ", ?)");
                }
                else
                {
                    query.Length = 0;
                    query.Append("UPDATE URESOURCE SET URDATA = ?, ");
                    query.Append("UMODDATE = " + CommonFunctions.QueryDateTime(DateTime.Now, LWPlatform.LogonInfo.DatabaseType) + ", HSEC = " + LWPlatform.LogonInfo.HSec.ToString() + " ");
                    query.Append("WHERE URTYPE = ? AND URVALUE = 'CONTEXT' AND UNUMBER = " + LWPlatform.LogonInfo.UserID.ToString());
                }

                System.Data.Common.DbCommand command = connection.GetSqlStringCommand(
                    CommonFunctions.GetCommandString(query.ToString(), LWPlatform.LogonInfo.DatabaseType));
                // OleDb parameters bind by position, so their order must follow the question marks
                // in the text. INSERT lists URTYPE before URDATA, and UPDATE sets URDATA before
                // filtering on URTYPE. Swapping them would write the context into URTYPE.
                if (insertContext)
                {
                    AddQueryParameter(command, applicationName ?? string.Empty);
                    AddQueryParameter(command, applicationContext);
                }
                else
                {
                    AddQueryParameter(command, applicationContext);
                    AddQueryParameter(command, applicationName ?? string.Empty);
                }

                connection.ExecuteNonQuery(command);
            }
            catch (Exception ex)
            {
                // The StringBuilder itself is attached, not a copy of its text. An existing
                // non-null LASTSQL entry is left untouched.
                if (!ex.Data.Contains("LASTSQL"))
                {
                    ex.Data.Add("LASTSQL", query);
                }
                else if (ex.Data["LASTSQL"] == null)
                {
                    ex.Data["LASTSQL"] = query;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Returns the stored URDATA text, or an empty string when no row matches or the column is
        /// null. ExecuteScalar then yields null or DBNull, and both convert to an empty string.
        /// </summary>
        public static string LoadApplicationContext(Database connection, string applicationName)
        {
            string context = string.Empty;
            StringBuilder query = new StringBuilder();
            try
            {
                query.Append("SELECT URDATA FROM URESOURCE WHERE UNUMBER = " + LWPlatform.LogonInfo.UserID.ToString() +
                             " AND URTYPE = ? AND URVALUE = 'CONTEXT'");

                System.Data.Common.DbCommand command = connection.GetSqlStringCommand(
                    CommonFunctions.GetCommandString(query.ToString(), LWPlatform.LogonInfo.DatabaseType));
                AddQueryParameter(command, applicationName ?? string.Empty);

                object contextContent = connection.ExecuteScalar(command);
                if (!string.IsNullOrEmpty(Convert.ToString(contextContent)))
                {
                    context = Convert.ToString(contextContent);
                }
            }
            catch (Exception ex)
            {
                if (!ex.Data.Contains("LASTSQL"))
                {
                    ex.Data.Add("LASTSQL", query);
                }
                else if (ex.Data["LASTSQL"] == null)
                {
                    ex.Data["LASTSQL"] = query;
                }
                throw ex;
            }
            return context;
        }

        /// <summary>
        /// Creates an unnamed OleDbParameter, bound purely by its position in the collection, with
        /// its type inferred from the value.
        /// </summary>
        private static void AddQueryParameter(System.Data.Common.DbCommand command, object value)
        {
            System.Data.OleDb.OleDbParameter parameter = new System.Data.OleDb.OleDbParameter();
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
