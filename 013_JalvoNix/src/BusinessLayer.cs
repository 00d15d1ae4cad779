using System;
using System.Data.SqlTypes;
using System.Windows.Forms;


using Microsoft.Win32;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;

namespace JalvoNix
{
    #region Central Public Enumerators for Business Layer

    /// <summary>
    /// Enum holding the Exception Managament mode, based on this the application will trigger the ;
    /// Exception publisher object.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application.")]
    public enum ExceptionManagementMode
    {
        /// <summary>
        /// If the mode is equal 0 - no exception will be formatted & published
        /// </summary>
        Off,

        /// <summary>
        /// If the mode is equal 1 -  exception will be published by the ;
        /// Exception Publisher object.
        /// </summary>
        On
    };
    /// <summary>
    /// The suppression keeps these upper-case names because another application depends on them.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application (StructureCanvasEditor).")]
    public enum FormType
    {
        EXCEPTIONFORM,
        MESSAGEFORM
    };
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application (StructureCanvasEditor).")]
    public enum ImageType
    {
        INFO,
        WARNING
    };
    /// <summary>
    /// Defines the report types it could be Progress Report, 
    /// Access report, MS-Word report
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application.")]
    public enum LWReportType
    {
        /// <summary>
        /// Members carry implicit values starting at 0, so inserting a member before COA or NONE
        /// changes every later value.
        /// </summary>
        PROGRESS,
        ACCESS,
        WORD,
        CRYSTAL,
        MOR,
        EXPORT,
        COA,// Will be used for CofA reporting format
        NONE
    };

    /// <summary>
    /// Defines the particular report owner object
    /// </summary>                
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application (StructureCanvasEditor).")]
    public enum OwnershipObject
    {
        SAMPLE,
        ANALYSIS,
        LOCCODE,
        REPORT,
        DEFAULT
    };

    /// <summary>
    /// Published Format could be either Exception or Xml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application (StructureCanvasEditor).")]
    public enum PublisherFormat
    {
        Exception,
        Xml
    };

    /// <summary>
    /// Enum holding the Publisher mode
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application (StructureCanvasEditor).")]
    public enum PublisherMode
    {
        Off,
        On
    };
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter",
        Justification = "It affects other application (StructureCanvasEditor).")]
    public enum SupportedDataTypeForListViewSorting
    {
        STRING,
        DATETIME,
        INT,
        DECIMAL
    }

    #endregion Central Public Enumerators for Business Layer


    #region Public Utility Interface

    /// <summary>
    /// This interface is responsible for publishing the Exception that is coming from the Exception -
    /// Handling Block
    /// </summary>
    public interface IExceptionPublisher
    {

        /// <summary>
        /// This function will provide the publishing service for the 
        /// Business Layer and the other Entities. 
        /// In future if yu want to change the publishing model - do it here.
        /// In future if the publishing Entity comes from the present call machine, 
        /// make sure that the pucblishing object is available to the calling Layer by all the ;
        /// Logical layers.
        /// </summary>        
        /// <param name="exception">exception object containing the 
        /// exception coming from the business logic layer</param>
        /// <param name="additionalInfo">additional information mapped in the xml file, later provided to the publisher 
        /// componenet</param>
        /// <param name="configSettings">configuration(.config file) settings are provided to the publisher</param>                
        void Publish(Exception exception,
            System.Collections.Specialized.NameValueCollection additionalInfo,
            System.Collections.Specialized.NameValueCollection configSettings);

    }

    /// <summary>
    /// This interface is responsible for publishing the Exception that is coming from the Exception -
    /// Handling Block in Xml format
    /// </summary>
    public interface IExceptionXmlPublisher
    {
        /// <summary>
        /// This function will provide the publishing service for the 
        /// Business Layer and the other Entities. 
        /// In future if yu want to change the publishing model - do it here.
        /// In future if the publishing Entity comes from the present call machine, 
        /// make sure that the pucblishing object is available to the calling Layer by all the ;
        /// Logical layers.
        /// </summary>        
        /// <param name="exceptionInfo">exception object containing the 
        /// exception coming from the business logic layer</param>
        /// <param name="configSettings">configuration(.config file) settings are provided to the publisher</param> 
        void Publish(System.Xml.XmlDocument exceptionInfo,
            System.Collections.Specialized.NameValueCollection configSettings);

        /// <summary>
        /// Publisher Should have a connection made available to the database
        /// Setter property to get connection object from log manager to publisher
        /// For later delatils refer HLD 4.2 - Programming Logic on How to use the ;
        /// Database Block
        /// </summary>
        Database TheConnection { get; set; }

        /// <summary>
        /// Application logic should be able to publish the application path of the 
        /// running application to the current publisher object that is in execution
        /// so that further, it can be provided to the external publishers
        /// eg. xml publisher
        /// </summary>
        string ApplicationPath { get; set; }

        /// <summary>
        /// Application logic should be able to publish the application name of the 
        /// running application to the current publisher object that is in execution
        /// so that further, it can be provided to the external publishers
        /// eg. xml publisher
        /// </summary>
        string ApplicationName { get; set; }

    }
    
    /// <summary>
    /// Values are help-topic identifiers. Several names intentionally share one value, and any
    /// lookup by value returns only one of those names.
    /// </summary>
    public enum LWHelpMapEnumerator
    {
        /// <summary>
        /// The desktop topics run from 10000 to 10020 in steps of one.
        /// </summary>
        LWDesktop_Assign_Menu_Pane_Or_Tool_Bar_To_User = 10000,
        LWDesktop_Audit_Trail_Configuration = 10001,
        LWDesktop_Audit_Trail_Viewer = 10002,
        LWDesktop_Basic_State_Categories = 10003,
        LWDesktop_Customizing_Menu_Pane = 10004,
        LWDesktop_Customizing_Tool_Bar = 10005,
        LWDesktop_Error_Viewer = 10006,
        LWDesktop_Graphic_Workflow_Architect = 10007,
        LWDesktop_PRILETOR_Desktop_General_Information = 10008,
        LWDesktop_Priletor_Dektop6_0 = 10009,
        LWDesktop_Message_Faclity = 10010,
        LWDesktop_Message_Queue_Configuration = 10011,
        LWDesktop_Object_Publisher = 10012,
        LWDesktop_State_Master = 10013,
        LWDesktop_State_Master_BasicStateTypes = 10014,
        LWDesktop_State_Transition = 10015,
        LWDesktop_System_Configuration = 10016,
        LWDesktop_System_Manager_Mode = 10017,
        LWDesktop_System_Manager_Mode_UserPrivileges = 10018,
        LWDesktop_System_Preferences = 10019,
        LWDesktop_System_Status = 10020,

        /// <summary>
        /// The analysis-list block starts at 10100. Some numbers are skipped, such as 10107, 10111
        /// and 10112.
        /// </summary>
        LWAnlList_Analysis_List_Maintenance = 10100,
        LWAnlList_Analysis_List_Maintenance_Window = 10101,
        LWAnlList_Analysis_Types = 10102,
        LWAnlList_Assign_Container = 10103,
        LWAnlList_Calculation_Tab_Multi_Component = 10104,
        LWAnlList_Calculation_Tab_Single_Component = 10105,
        LWAnlList_Clear_Study_Group = 10106,
        LWAnlList_Components_Tab_Multi_Component = 10108,
        LWAnlList_Configure_the_tree_view = 10109,
        LWAnlList_Container_Analysis = 10110,
        LWAnlList_Default_Text_Narrative = 10113,
        LWAnlList_Format_Columns = 10114,
        LWAnlList_Load_From_Study_Group = 10115,
        LWAnlList_Merge_Analysis_From_Study_Group = 10119,
        LWAnlList_Merge_From_Study_Group = 10120,
        LWAnlList_Multi_Component_Analysis = 10121,
        LWAnlList_Narrative_Text_Analysis = 10122,
        LWAnlList_Print_information_on_a_specific_location_code = 10124,
        LWAnlList_Results = 10125,
        LWAnlList_Rounding_off_Rules = 10126,
        LWAnlList_Set_Up_And_Assign_Matrix_to_Analysis = 10127,
        LWAnlList_Single_Component_Analysis = 10128,
        LWAnlList_Special_Information = 10130,
        /// <summary>
        /// The two specification entries are listed out of numeric order: multi-component is 10132
        /// and single-component is 10131.
        /// </summary>
        LWAnlList_Specification_Tab_Multi_Component = 10132,
        LWAnlList_Specification_Tab_Single_Component = 10131,
        LWAnlList_Study_Group_Analysis = 10134,

        LWLocList_Analysis_Order_tab = 10200,
        LWLocList_Comments_tab = 10201,
        LWLocList_Configure_the_tree_view = 10202,
        LWLocList_Create_a_location_code = 10203,
        LWLocList_Create_and_select_a_special_price_list = 10204,
        LWLocList_Format_Columns = 10205,
        LWLocList_Location_code_tab = 10206,
        LWLocList_Location_List_Maintenance = 10207,
        LWLocList_Location_List_Maintenance_Window = 10208,
        LWLocList_Options_tab = 10209,
        LWLocList_Print_information_on_a_specific_location_code = 10210,
        LWLocList_Rounding_off_Rules = 10211,
        LWLocList_Special_Info_tab = 10212,
        LWLocList_Specifications_tab = 10213,
        LWLocList_System_Manager_Mode = 10214,
        LWLocList_User_Fields_tab = 10215,

        /// <summary>
        /// The inventory topics reuse numbers heavily. For example, the add, edit and delete item
        /// entries all map to 10405, and every transaction entry maps to 10412.
        /// </summary>
        LWCInv__Help_Alerts = 10400,
        LWCInv_FirstTimeUser = 10403,
        LWCInv_Maintenance_EditPickList = 10405,
        /// <summary>
        /// LWCInv_Maintenance and LWCInv_Master are both 10406, so converting 10406 back to a name
        /// yields only one of them.
        /// </summary>
        LWCInv_Maintenance = 10406,
        LWCInv_Master = 10406,
        LWCInv_Master_AddItemMaster = 10405,
        LWCInv_Master_AddItem = 10405,
        LWCInv_Master_AddSupplier = 10409,
        LWCInv_Master_AddTestKit = 10410,
        /// <summary>
        /// This entry and LWCInv_Master_AllocateTestKitToAnalysis are both 10401.
        /// </summary>
        LWCInv_Master_AddTestKitInAnalysis = 10401,
        LWCInv_Master_DeleteItemMaster = 10405,
        LWCInv_Master_DeleteItem = 10405,
        LWCInv_Master_DeleteItemFromKit = 10410,
        LWCInv_Master_DeleteSupplier = 10409,
        LWCInv_Master_EditItemInKit = 10410,
        LWCInv_Master_EditItemMaster = 10405,
        LWCInv_Master_EditSupplier = 10409,
        LWCInv_Master_EditTestKit = 10410,
        LWCInv_Master_IsPreferredItem = 10421,
        LWCInv_Master_NeedsCertification = 10412,
        LWCInv_Master_SearchSupplier = 10424,
        LWCInv_Master_SearchKit = 10411,
        LWCInv_Master_StorageLocation = 10408,
        LWCInv_Master_TestKit = 10410,
        LWCInv_Master_WhatIsItem = 10405,
        LWCInv_Master_WhatIsSupplier = 10409,
        LWCInv_Reports_IconsInItemReport = 10407,
        LWCInv_Reports_Item_Report = 10407,
        LWCInv_Reports_Issue_And_Receipt_Item = 10407,
        LWCInv_Reports_ItemReportScreen = 10407,
        LWCInv_Reports_Items_Availability = 10407,
        LWCInv_Reports_Items_Consumed = 10407,
        LWCInv_Management_Help = 10402,
        LWCInv_Reports_SupplierReport = 10407,
        LWCInv_Reports_TestKitConfiguration = 10407,
        LWCInv_Reports = 10407,
        LWCInv_Reports_ItemStockReport = 10407,
        LWCInv_Transactions = 10412,
        LWCInv_Transactions_AutoConsumption = 10412,
        LWCInv_Transactions_DirectConsumption = 10412,
        LWCInv_Transactions_EnterItemDetails = 10412,
        LWCInv_Transactions_Issue = 10412,
        LWCInv_Transactions_Issue_Return = 10412,
        LWCInv_Transactions_ItemCertification = 10412,
        LWCInv_Transactions_OpeningStock = 10412,
        LWCInv_Transactions_PurchaseRequisition = 10412,
        LWCInv_Transactions_PurchaseRequistion = 10412,
        LWCInv_Transactions_Receipt = 10412,
        LWCInv_Transactions_ReceiptReturn = 10412,
        LWCInv_Transactions_WhatIsDirectConsumption = 10412,
        LWCInv_Transactions_WhatIsReconciliation = 10412,
        LWCInv_Master_AllocateTestKitToAnalysis=10401,
        /// <summary>
        /// These entries are all 0, so they map to no numbered topic and cannot be told apart by
        /// value.
        /// </summary>
        ProcessScheduler_Service_Controller = 0,
          ScanDaemon_Service_Controller =  0,
          Scan_Daemon_Configuration =  0,
         eWorkSheet_Configuration =  0,
          quickTrack = 0,
          ctrlChartMDLStudy   = 0,
        
        /// <summary>
        /// The explorer block, 10300 to 10309, is placed after the inventory block even though its
        /// numbers are lower.
        /// </summary>
        LWWinExplorer_Configuration = 10300,
        LWWinExplorer_Generate_and_Print_Reports = 10301,
        LWWinExplorer_Inactive = 10302,
        LWWinExplorer_Invoice_Queue_View = 10303,
        LWWinExplorer_Priletor_Explorer = 10304,
        LWWinExplorer_Options = 10305,
        LWWinExplorer_Pending = 10306,
        LWWinExplorer_Report_Queue_View = 10307,
        LWWinExplorer_Validation_Queue_View = 10308,
        LWWinExplorer_View_Types = 10309,
        
        /// <summary>
        /// This block runs from 10500 to 10522. Its names carry no module prefix, so they must stay
        /// distinct from the others by name alone.
        /// </summary>
        Introduction_to_PRILETOR                    =10500,
        How_to_use_this_Discharge_Monitor_help      =10501,
        Hardware_and_Software_Requirements          =10502,
        Features_of_Discharge_Monitor               =10503,
        Getting_Started                             =10504,
        Menu_Options                                =10505,
        File_Menu_Items                             =10506,
        View_Menu_Items                             =10507,
        Tools_Menu_Item                             =10508,
        Setup_menu_Item                             =10509,
        Help_menu_Item                              =10510,
        Workflow                                    =10511,
        DMR_Setup_form                              =10512,
        Control_File_Maintenance_form               =10513,
        Permits                                     =10514,
        Discharge_Maintenance_form                  =10515,
        Requirements_form                           =10516,
        Calculate_Final_Records_form                =10517,
        Print_DMR                                   =10518,
        Column_config                               =10519,
        History_calculation                         =10520,
        About_PRILETOR                              =10521,
        Technical_Support                           =10522,
        
        /// <summary>
        /// The designer block skips 10807 and 10808.
        /// </summary>
        LWSIFormDesigner_Introduction_Template_Designer =10800, 
        LWSIFormDesigner_Menu_Bar_Items =10801,
        LWSIFormDesigner_Layout_menu    =10802,
        LWSIFormDesigner_Tool_Bar_ioncs =10803,
        LWSIFormDesigner_Text_Box       =10804,
        LWSIFormDesigner_PickType       =10805,
        LWSIFormDesigner_Date_Time      =10806, 
        LWSIFormDesigner_Check_Box      =10809,
        LWSIFormDesigner_Label          =10810,
        
        Introduction_to_QA_QC_module            =10900, 
        QA_QC_Hardware_and_Software_Requirements=10901, 
        QA_QC_Getting_Started                    =10902,
        
        /// <summary>
        /// The trailing "1" on these names keeps them apart from similar names above, such as
        /// Hardware_and_Software_Requirements at 10502.
        /// </summary>
        Introduction1                               =11000, 
        Hardware_and_Software_requirements1                    =11001,
        Work_Flow                               =11002,
        
        /// <summary>
        /// The license-manager block, 10700 to 10705, comes after blocks with higher numbers, so
        /// order within the enum does not reflect value.
        /// </summary>
        Introduction_License_Manager               =10700,
        License_Information                        =10701,
        Optional_Application_License_Manager       =10702,
        License_Usage_Information                  =10703,
        License_Usage_Statistics                   =10704,
        Instrument_Interfaces                      =10705
            }
     

    #endregion Public Utility Interface

    /// <summary>
    /// Enum for Different Form TYpes
    /// </summary>

    public enum LWInterfaceType
    {
        /// <summary>
        /// Values are implicit from 0, so reordering members changes any stored or compared value.
        /// </summary>
        Standard,
        CustomSingleComponent,
        CustomMultiComponent,
        GRF,  //ms grf
    };

    /// <summary>
    /// Enum for the menu item we allow to configure.
    /// </summary>
    public enum SystemMenuItems
    {
        /// <summary>
        /// Values are implicit from 0 in the listed order, so new items should be added at the end
        /// to keep existing values unchanged.
        /// </summary>
        Configure_MenuAndToolbar,
        Assign_MenuAndToolbar,
        Object_Publisher,
        Workflow_Architect,
        Audit_Trail_Config,
        Message_Queue_Config,
        Audit_Trail,
        Error_Log,
        MyPreferences,
        Help,
        About_PRILETOR,
        Configure_EmailServer,
        Send_Email,
        Change_Password,
        Configure_License,
        Audit_Trail_ChecksumViewer,
        SampleLogin_DateTime_Settings,
        App_Configurator,
        Instrument_Configurator
    }
}
