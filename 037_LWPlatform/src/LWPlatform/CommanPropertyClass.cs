using System;
using System.Data;

namespace LWPlatform
{
    /// <summary>
    /// Static values shared across the editor forms. They hold one transition or state at a time,
    /// so opening a second one overwrites the first.
    /// </summary>
    class CommanPropertyClass
    {
        /// <summary>
        /// Object type used by the delete and lookup queries in CommanClass; it must be set before
        /// saving or reading transitions.
        /// </summary>
        private static string Object_Name = "";
        private static string Start_State_Name = "";
        private static string End_State_Name = "";
        private static string Trans_Type="";
        private static string Auto_Rule = "";
        /// <summary>
        /// Kept as text; UpdateDB parses the priority to an integer, so it must hold digits there.
        /// </summary>
        private static string priority = "";
        private static string privilege = "";
        private static string Notify_Target = "";
        private static string Notify_Type = "";
        private static string Manual_eSign_Dialog = "";
        private static string Action_Code = "";
        private static string Action_Label = "";
        private static string State_Object_Name = "";
        private static string State_Name = "";
        /// <summary>
        /// Pairs of start and end states to delete on the next save; null means there is nothing to
        /// delete. It is not cleared after a save.
        /// </summary>
        private static DataTable dtTempDelTable = null;

        /// <summary>
        /// To Get set ObjectName
        /// </summary>
        public static string ObjectName
        {
            get { return CommanPropertyClass.Object_Name; }
            set { CommanPropertyClass.Object_Name = value; }
        }

        /// <summary>
        /// To Get Set StartState of the transition
        /// </summary>
        public static string StartState
        {
            get { return CommanPropertyClass.Start_State_Name; }
            set { CommanPropertyClass.Start_State_Name = value; }
        }

        /// <summary>
        /// To Get Set EndState of the transition
        /// </summary>
        public static string EndState
        {
            get { return CommanPropertyClass.End_State_Name; }
            set { CommanPropertyClass.End_State_Name = value; }
        }

        /// <summary>
        /// Get Set the Auto_Rule of the transition
        /// </summary>
        public static string AutoRule
        {
            get { return CommanPropertyClass.Auto_Rule; }
            set { CommanPropertyClass.Auto_Rule = value; }
        }

        /// <summary>
        /// Get Set the priority of the transition
        /// </summary>
        public static string Priority
        {
            get { return CommanPropertyClass.priority; }
            set { CommanPropertyClass.priority = value; }
        }

        /// <summary>
        /// To Get Set Privileges of the transition
        /// </summary>
        public static string Privilege
        {
            get { return CommanPropertyClass.privilege; }
            set { CommanPropertyClass.privilege = value; }
        }

        /// <summary>
        /// To Get Set Notify Target of the transition
        /// </summary>
        public static string NotifyTarget
        {
            get { return CommanPropertyClass.Notify_Target; }
            set { CommanPropertyClass.Notify_Target = value; }
        }

        /// <summary>
        /// To Get Set NotifyType of the transition
        /// </summary>
        public static string NotifyType
        {
            get { return CommanPropertyClass.Notify_Type; }
            set { CommanPropertyClass.Notify_Type = value; }
        }

        /// <summary>
        /// To Get Set Manual Esign Dialog of the transition
        /// </summary>
        public static string Manual_eSign
        {
            get { return CommanPropertyClass.Manual_eSign_Dialog; }
            set { CommanPropertyClass.Manual_eSign_Dialog = value; }
        }

        /// <summary>
        /// To Get the Transition Type
        /// </summary>
        public static string TransitionType
        {
            get { return CommanPropertyClass.Trans_Type; }
            set { CommanPropertyClass.Trans_Type = value; }
        }

        /// <summary>
        /// To Get Action Code
        /// </summary>
        public static string ActionCode
        {
            get { return CommanPropertyClass.Action_Code; }
            set { CommanPropertyClass.Action_Code = value; }
        }

        /// <summary>
        /// To Get Action Label
        /// </summary>
        public static string ActionLabel
        {
            get { return CommanPropertyClass.Action_Label; }
            set { CommanPropertyClass.Action_Label = value; }
        }

        /// <summary>
        /// To Get StateObjectName of state
        /// </summary>
        public static string StateObjectName
        {
            get { return CommanPropertyClass.State_Object_Name; }
            set { CommanPropertyClass.State_Object_Name = value; }
        }


        /// <summary>
        /// To Get StateName of state
        /// </summary>
        public static string StateName
        {
            get { return CommanPropertyClass.State_Name; }
            set { CommanPropertyClass.State_Name = value; }
        }

        /// <summary>
        /// TO Get the Temp Delete DataTable
        /// </summary>
        public static DataTable TempDeleteDataTable
        {
            get { return CommanPropertyClass.dtTempDelTable; }
            set { CommanPropertyClass.dtTempDelTable = value; }
        }
    }
}
