/*
 * Exposes rule names by reflection: GetRules gathers the public method names of the object's
 * runtime type, so public methods added in a subclass are listed too, minus itself, CheckRule and
 * the four object methods. CheckRule uppercases the name and returns false.
 */
using System;
using System.Collections;
using System.Data;
namespace LWPlatform
{
   public class LWCustomRules
    {
        public string[] GetRules(string strLWObjectTpye)
        {
            ArrayList rList = new ArrayList();

            try
            {
                // Filtering is by name only, so each overload of a public method adds its name
                // again.
                System.Reflection.MethodInfo[] methods = this.GetType().GetMethods(); //Get Methods
                foreach (System.Reflection.MethodInfo method in methods)
                {
                    if (method.Name != "GetRules" && method.Name != "CheckRule" &&
                        method.Name != "ToString" && method.Name != "GetHashCode" &&
                        method.Name != "GetType" && method.Name != "Equals")
                    {
                        rList.Add(method.Name);
                    }
                }

                return ((string[])(rList.ToArray(typeof(string))));
            }
            catch (Exception objException)
            {
                // The error is logged and any names gathered before the failure are still
                // returned.
                LWErrorHandler.LogErrorToDB(objException, Error.SECURITY_LEVEL.INTERNAL_USER.ToString(),
                    Error.LOG_TYPE.LW_ERROR.ToString());
                return ((string[])(rList.ToArray(typeof(string))));
            }
        }

        public bool CheckRule(string Rule, LWObjects objLWObject)
        {
            Rule = Rule.ToUpper();
            return false;
        }
    }


}
