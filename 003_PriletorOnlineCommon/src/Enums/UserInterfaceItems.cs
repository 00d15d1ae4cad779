/*
 * Names 71 screens and controls, each tagged with a Title string, using implicit values that count
 * from 0 in declaration order. AlienProfile is 0 and ValidateSamplesSettings is 70. Many titles
 * pair a parent with an element after an underscore, such as alienProfile and
 * alienProfile_groupsPanel. No value is written out, so the order of the lines is what fixes each
 * number.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    /// <summary>
    /// Inserting, removing or moving any member renumbers every member after it. For example,
    /// adding one before GroupRoles would shift GroupRoles from 4 to 5 and move every later member
    /// up by one. Any int value stored or compared elsewhere would then point at a different item.
    /// </summary>
    public enum UserInterfaceItems
    {
        /// <summary>
        /// default(UserInterfaceItems) is AlienProfile because it holds 0; no None member stands
        /// for an unset value.
        /// </summary>
        [Title("alienProfile")]
        AlienProfile,
        [Title("alienProfile_groupsPanel")]
        AlienProfileGroupsPanel,
        [Title("alienProfile_personalInfoPanel")]
        AlienProfilePersonalInfoPanel,
        [Title("alienProfile_rolesPanel")]
        AlienProfileRolesPanel,
        [Title("groupRoles")]
        GroupRoles,
        [Title("groupRoles_usersPanel")]
        GroupRolesUsersPanel,
        [Title("groupRoles_setRoleCheckbox")]
        GroupRolesSetRoleCheckbox,
        [Title("inventories")]
        Inventories,
        [Title("inventories_createInventoryButton")]
        InventoriesCreateInventoryButton,
        [Title("inventories_createMixtureButton")]
        InventoriesCreateMixtureButton,
        [Title("inventoryMixtureDetails")]
        InventoryMixtureDetails,
        [Title("inventoryMixtureDetails_editPanel")]
        InventoryMixtureDetailsEditPanel,
        [Title("mixtureTemplates")]
        MixtureTemplates,
        [Title("mixtureTemplates_createTemplateButton")]
        MixtureTemplatesCreateTemplateButton,
        [Title("mixtureTemplates_deleteTemplateButton")]
        MixtureTemplatesDeleteTemplateButton,
        [Title("mixtureTemplateDetails")]
        MixtureTemplateDetails,
        [Title("mixtureTemplateDetails_editPanel")]
        MixtureTemplateDetailsEditPanel,
        /// <summary>
        /// Title strings do not always mirror member names. ReviewSamples carries
        /// samples_review_view, Review carries review_samples, and SamplesMultiView carries
        /// samples_multi_edit.
        /// </summary>
        [Title("samples_review_view")]
        ReviewSamples,
        [Title("review_samples")]
        Review,
        [Title("log_batch_details")]
        LogBatchDetails,
        [Title("edit_log_batch")]
        EditLogBatch,
        [Title("manage_log_batch_comments")]
        ManageLogBatchComments,
        [Title("operations")]
        Operations,
        [Title("roles")]
        Roles,
        [Title("roles_addRoleButton")]
        RolesAddRoleButton,
        [Title("roles_editRoleButton")]
        RolesEditRoleButton,
        [Title("roles_deleteRoleButton")]
        RolesDeleteRoleButton,
        [Title("roles_permissionsPanel")]
        RolesPermissionsPanel,
        [Title("roles_roleStatusSwitcher")]
        RolesRoleStatusSwitcher,
        [Title("userRoles")]
        UserRoles,
        [Title("userRoles_groupsPanel")]
        UserRolesGroupsPanel,
        [Title("userRoles_setRoleCheckbox")]
        UserRolesSetRoleCheckbox,
        [Title("locations")]
        Locations,
        [Title("locations_detailsPanel")]
        LocationsDetailsPanel,
        [Title("locations_addLocationButton")]
        LocationsAddLocationButton,
        [Title("locations_deleteLocationButton")]
        LocationsDeleteLocationButton,
        [Title("dashboard")]
        Dashboard,
        [Title("dashboard_editOutOfBox")]
        DashboardEditOutOfBox,
        [Title("samples")]
        Samples,
        [Title("samplesExplorer")]
        SamplesExplorer,
        [Title("logBatchExplorer")]
        LogBatchExplorer,
        [Title("qAQcBatchExplorer")]
        QAQcBatchExplorer,
        [Title("collectionGroupExplorer")]
        CollectionGroupExplorer,
        /// <summary>
        /// Titles mix camelCase, as in logBatchExplorer, with snake_case, as in sample_login, so a
        /// title cannot be derived from its member name.
        /// </summary>
        [Title("sample_login")]
        SampleLogin,
        [Title("manage_login_groups")]
        ManageLoginGroup,
        [Title("create_collection_groups")]
        CreateCollectionGroups,
        [Title("edit_collection_groups")]
        EditCollectionGroups,
        [Title("sessions")]
        Sessions,
        [Title("samples_editExplorerSettings")]
        EditExplorerSettings,
        [Title("auditTrail")]
        AuditTrail,
        [Title("replicates_view")]
        ReplicatesView,
        [Title("replicates_edit")]
        ReplicatesEdit,
        [Title("jobsManagement")]
        JobsManagement,
        [Title("analyses_details")]
        AnalysesDetails,
        [Title("analyses_edit")]
        AnalysesEdit,
        [Title("analyses_enter")]
        AnalysesEnter,
        [Title("samples_details")]
        SamplesDetails,
        [Title("samples_edit")]
        SamplesEdit,
        [Title("samples_multi_edit")]
        SamplesMultiView,
        [Title("result_entry_templates")]
        ResultEntryTemplates,
        [Title("result_entry_templates_edit")]
        ResultEntryTemplatesEdit,
        [Title("result_entry")]
        ResultEntryData,
        [Title("mobile_templates_view")]
        MobileTemplatesView,
        [Title("mobile_templates_edit")]
        MobileTemplatesEdit,
        [Title("reorder_samples")]
        ReorderSamples,
        [Title("analyses_add")]
        AddAnalyses,
        [Title("analyses_delete")]
        DeleteAnalyses,
        [Title("workload_queue_manager")]
        WorkloadQueueManager,
        [Title("validate_samples")]
        ValidateSamples,
        [Title("wqm_settings_dialog")]
        WorkloadQueueManagerSettings,
        /// <summary>
        /// The trailing comma after the last member is legal C#, so a new member can be appended
        /// below without editing this line. Appended members take 71, 72 and so on, leaving
        /// existing values unchanged.
        /// </summary>
        [Title("vs_settings_dialog")]
        ValidateSamplesSettings,
    }
}
