/*
 * Handles collection groups: paged search, create, update, delete, moving samples into a group,
 * claiming ownership and bulk sync from a client system. Writes go through either the query layer
 * or the repository, and each change is recorded as audit trail strings collected in an
 * IAuditTrailManager and saved at the end. The private AuditTrail helper creates a manager when
 * given null and returns it, so loops pass the same manager back in and save once. Move and Delete
 * run their data changes and audit saves inside one TransactionScope that is completed only after
 * every step succeeds. MoveCheckAsync and MoveToCollectionGroupAsync share the same sample
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.Models.Enums;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
  public class CollectionGroupLogic: ICollectionGroupLogic
  {
    /// <summary>
    /// Object type tags passed to the audit trail factory and entries; the same manager can hold
    /// entries whose object type differs from the one it was created with.
    /// </summary>
    private const string COLLECTION_GROUP_OBJECT_TYPE = "COLLECTIONGROUP";
    private const string LOG_BATCH_OBJECT_TYPE = "LOGBATCHDETAILS";
    private const string SAMPLE_OBJECT_TYPE = "SAMPLE";
    private readonly IApplicationContext _applicationContext;
    private readonly ICollectionGroupRepository _collectionGroupRepository;
    private readonly ICollectionGroupQueries _collectionGroupQueries;
    private readonly IAuditTrailManagerFactory _auditTrailManagerFactory;
    private readonly IAuditTrailLogic _auditTrailLogic;
    private readonly IQueryExecutor _queryExecutor;
    private readonly ILogBatchQueries _logBatchQueries;
    private readonly IConfigurationLogic _configurationLogic;
    private readonly IUserProfileLogic _userProfileLogic;
    private readonly IAuditTrailQueries _auditTrailQueries;

    public CollectionGroupLogic(IApplicationContext applicationContext,
                                   ICollectionGroupRepository collectionGroupRepository,
                                   ICollectionGroupQueries collectionGroupQueries,
                                   IAuditTrailManagerFactory auditTrailManagerFactory,
                                   IAuditTrailLogic auditTrailLogic,
                                   IQueryExecutor queryExecutor,
                                   ILogBatchQueries logBatchQueries,
                                   IConfigurationLogic configurationLogic,
                                   IUserProfileLogic userProfileLogic,
                                   IAuditTrailQueries auditTrailQueries)
    {
      _applicationContext = applicationContext;
      _collectionGroupRepository = collectionGroupRepository;
      _collectionGroupQueries = collectionGroupQueries;
      _auditTrailManagerFactory = auditTrailManagerFactory;
      _auditTrailLogic = auditTrailLogic;
      _queryExecutor = queryExecutor;
      _logBatchQueries = logBatchQueries;
      _configurationLogic = configurationLogic;
      _userProfileLogic = userProfileLogic;
      _auditTrailQueries = auditTrailQueries;
    }

    /// <summary>
    /// Returns list of collection groups.    
    /// </summary>
    public async Task<PageResponse<CollectionGroupInfoModel>> Search(PageRequest<CollectionGroupFilter, CollectionGroupFields> request)
    {      
      // The query receives paging, filter and sort together, so only one page of rows is
      // materialized here.
      var batches = (await _collectionGroupQueries.Search(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder)).ToArray();

      // TotalCount is read from the first row's Total; an empty page, such as Skip past the last
      // row, reports 0 even when matching rows exist.
      return new PageResponse<CollectionGroupInfoModel>(request)
      {
        TotalCount = batches.Length > 0 ? batches[0].Total : 0,
        PageItems = batches.ToArray()
      };
    }


    /// <summary>
    /// Return a new collection group
    /// </summary>
    /// <param name="model">The collection group data</param>
    public async Task<CollectionGroupInfoModel> CreateAsync(CollectionGroupCreateModel model)
    {
      // Both checks run before any insert, so a null model, an empty name or a duplicate name
      // throws LogicValidationException without writing anything.
      CheckModelIsNotNull(model);
      CheckModelName(model);

      var id = await _collectionGroupQueries.CreateAsync(model);

      IAuditTrailManager auditTrailManager = await _auditTrailManagerFactory.Create(COLLECTION_GROUP_OBJECT_TYPE, model.Reason);
      
      // Two entries are written for a new group: a Changed entry carrying the user's reason and a
      // Create entry with a fixed text, both with a null old value.
      var auditValue = _auditTrailLogic.GetAuditTrailString(id.ToString(), AuditTrailType.Changed, null, model.CollectionGroupName, "Name", model.Reason?.Reason, COLLECTION_GROUP_OBJECT_TYPE);
      var auditValueCreated = _auditTrailLogic.GetAuditTrailString(id.ToString(), AuditTrailType.Create, null, model.CollectionGroupName, "Name", "Collection group added", COLLECTION_GROUP_OBJECT_TYPE);
      
      auditTrailManager.Add(auditValue);
      auditTrailManager.Add(auditValueCreated);

      await auditTrailManager.Save();

      // The group is read back by its new id so the caller gets the stored values rather than the
      // input model.
      return await _collectionGroupQueries.GetByIdAsync(id);
    }

    /// <summary>
    /// Checks the collection group name is available
    /// </summary>
    /// <param name="model">Collection group data</param>
    private void CheckModelName(CollectionGroupCreateModel model)
    {
      // A null model also ends up here, because model?.CollectionGroupName is null and
      // IsNullOrEmpty(null) is true.
      if (string.IsNullOrEmpty(model?.CollectionGroupName))
      {
        throw new LogicValidationException("Collection group name is required.");
      }

      // The uniqueness check is a synchronous repository call made before the insert.
      if (CheckCollectionNameExists(model?.CollectionGroupName))
      {
        throw new LogicValidationException("Collection group name already exist.");
      }
    }

    /// <summary>
    /// Added audit trail
    /// </summary>
    /// <param name="objectId">Audit trail object id</param>
    /// <param name="silentReason">Description of why a value was changed if applicable</param>
    /// <param name="oldValue">Original value</param>
    /// <param name="newValue">Modified value</param>
    /// <param name="propName">Audit trail label</param>
    /// <param name="userReason">User reason for the modification</param>
    /// <param name="auditTrailManager">Audit trail manager for bulk updates</param>
    /// <param name="objectType">The type of object being updated</param>
    /// <returns>Audit trail manager</returns>
    private async Task<IAuditTrailManager> AuditTrail(string objectId, string silentReason, string oldValue, string newValue, string propName, AuditTrailReasonModel userReason, IAuditTrailManager auditTrailManager = null, string objectType = COLLECTION_GROUP_OBJECT_TYPE)
    {
      // The factory is called only on the first use; when a manager is passed in, objectType and
      // userReason still shape the entry but do not create a new manager.
      if (auditTrailManager == null)
        auditTrailManager = await _auditTrailManagerFactory.Create(objectType, userReason);

      // A Changed entry is added on every call, even when oldValue equals newValue.
      var auditValue = _auditTrailLogic.GetAuditTrailString(objectId, AuditTrailType.Changed, oldValue, newValue, propName, userReason?.Reason, objectType);
      auditTrailManager.Add(auditValue);

      // A second Create entry is added only for a non-empty silentReason; ClaimOwnershipAsync
      // passes one, so each claimed group gets two entries.
      if (!string.IsNullOrEmpty(silentReason))
      {
        var auditValueSilent = _auditTrailLogic.GetAuditTrailString(objectId, AuditTrailType.Create, oldValue, newValue, propName, silentReason, objectType);
        auditTrailManager.Add(auditValueSilent);
      }

      return auditTrailManager;
    }

    /// <summary>
    /// Updates an existing collection group and audit trail
    /// </summary>
    /// <param name="model">Collection group data</param>
    public async Task<CollectionGroupInfoModel> UpdateAsync(CollectionGroupUpdateModel model)
    {
      CheckModelIsNotNull(model);


      // The old state is read before the update so each audit entry can show the old value next to
      // the new one.
      var oldCollectionGroup = await _collectionGroupQueries.GetByIdAsync(model.CollectionGroupId);

      await _collectionGroupQueries.UpdateAsync(model);

      // Creates the audit manager and apply it to all updates even if nothing is changed
      var manager = await AuditTrail(model.CollectionGroupId.ToString(), null, oldCollectionGroup.Name, model.CollectionGroupName, "Name", model.Reason, null, COLLECTION_GROUP_OBJECT_TYPE);
      // Saves the collection group audit trail
      manager = await AuditTrail(model.CollectionGroupId.ToString(), null, oldCollectionGroup.Description, model.CollectionGroupDescription, "Description", model.Reason, manager, COLLECTION_GROUP_OBJECT_TYPE);

      // Owner is audited only when a new owner id is supplied; the new owner is recorded by
      // initials against the previous Owner text.
      if (model.CollectionGroupOwner.HasValue)
      {
        var newOwner = await _userProfileLogic.GetByIdAsync(model.CollectionGroupOwner.Value);
        manager = await AuditTrail(model.CollectionGroupId.ToString(), null, oldCollectionGroup.Owner, newOwner.Initials, "Owner", model.Reason, manager, COLLECTION_GROUP_OBJECT_TYPE);
      }

      // One Save writes the Name, Description and optional Owner entries together.
      await manager.Save();
      return await _collectionGroupQueries.GetByIdAsync(model.CollectionGroupId);
    }
    /// <summary>
    /// Run the same validation as the Move to action and return an error if the validation fails
    /// </summary>
    /// <param name="model">Move to collection group parameters</param>
    public async Task MoveCheckAsync(CollectionGroupMoveToModel model)
    {
      // Each error holds the sample id, a message and the PropertyChangeTypes code as a string.
      var errors = new List<Tuple<string, string, string>>();

      var samplesInfo = await _collectionGroupQueries.GetBySamplesAsync(model.Samples);

      // Forcing ForceUpdate to false makes the check report samples that sit in another group;
      // this also changes the caller's model instance.
      model.ForceUpdate = false;
      CheckSamplesReadyToMove(errors, model, samplesInfo);

      if (errors.Any())
      {        
        // All collected problems are thrown together rather than stopping at the first one.
        throw new SampleChangeLogicValidationException(errors);
      }
    }

    /// <summary>
    /// Move selected samples to a given collection group
    /// </summary>
    /// <param name="model">Move to collection group parameters</param>
    public async Task<SamplesMoveToCollectionResultModel> MoveToCollectionGroupAsync(CollectionGroupMoveToModel model)
    {
      // Same validation as MoveCheckAsync, but the caller's ForceUpdate is respected here, so
      // samples from other groups can be moved when it is true.
      var errors = new List<Tuple<string, string, string>>();

      var samplesInfo = await _collectionGroupQueries.GetBySamplesAsync(model.Samples);

      //Checks
      CheckSamplesReadyToMove(errors, model, samplesInfo);

      if (errors.Any())
      {
        throw new SampleChangeLogicValidationException(errors);
      }

      // Create the QBulk
      var samplesQBulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);
      new FieldMapping<SampleField>(FieldMapType.QueryAlias, SampleMapping.Map);

      // Set the default return values
      var collectionResultModel = new SamplesMoveToCollectionResultModel();

      // ReadCommitted with a 30 minute timeout; async flow is enabled so the ambient transaction
      // survives the awaits inside the block.
      using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 30, 0) }, TransactionScopeAsyncFlowOption.Enabled))
      {
        #region get models needed
        // Gets the collection group
        var collectionGroup = await _collectionGroupQueries.GetByIdAsync(model.CollectionGroupId);
        var reason = model.Reason;
        // Separate managers keep group-side entries and per-sample entries under their own object
        // types.
        IAuditTrailManager managerCollectionGroup = await _auditTrailManagerFactory.Create(COLLECTION_GROUP_OBJECT_TYPE, reason);
        IAuditTrailManager sampleAuditTrailManager = await _auditTrailManagerFactory.Create(SAMPLE_OBJECT_TYPE, reason);
        #endregion 

        foreach (var item in model.Samples)
        {
          // The info lookup gives the sample's previous group, used for the sample's old value and
          // for the removal entry below.
          var oldInfo = samplesInfo.FirstOrDefault(x => x.SampleId == item);

          // The object id combines group and sample, for example "7|S1", so the entry is tied to
          // that pair.
          managerCollectionGroup = await AuditTrail($"{model.CollectionGroupId}|{item}", "Sample moved to the collection group", null, item, "Sample", model.Reason, managerCollectionGroup, "COLLECTIONGROUP|SAMPLE");
          // The sample's own history records the change from its previous group name to the target
          // group's name.
          sampleAuditTrailManager.Add(_auditTrailLogic.GetAuditTrailString(item, AuditTrailType.Changed, oldInfo?.CollectionGroupName, collectionGroup.Name, "Collection group", reason?.Reason));

          // Only reached with ForceUpdate: moving S1 from group 5 to 7 adds "7|S1" as added and
          // "5|S1" as removed; a sample already in group 7 gets no removal entry.
          if (oldInfo?.CollectionGroupId != null && oldInfo.CollectionGroupId != model.CollectionGroupId)
          {
            managerCollectionGroup = await AuditTrail($"{oldInfo.CollectionGroupId}|{item}", "Sample removed from the collection group", item, null, "Sample", model.Reason, managerCollectionGroup, "COLLECTIONGROUP|SAMPLE");
          }

          // Adds the sample to the QBulk
          samplesQBulk.Add(_collectionGroupQueries.GenerateAddSampleToGroupScript(samplesQBulk.DynamicParameters, item, model.CollectionGroupId, false));
        }

        // The whole batch is executed once; with no samples nothing is sent.
        if (samplesQBulk.Any())
        {
          await _queryExecutor.ExecuteAsync(samplesQBulk.ToString(), samplesQBulk.DynamicParameters);
        }
        // The audit saves happen before Complete, so they are part of the same scope as the sample
        // updates.
        await sampleAuditTrailManager.Save();
        await managerCollectionGroup.Save();

        transactionScope.Complete();
      }

      // The result model is returned with its default values; nothing in this method fills it.
      return collectionResultModel;
    }

    /// <summary>
    /// Claims collection group ownership for any of the collection group ids that are not already assigned as owned by the logged in user
    /// </summary>
    /// <param name="claimedGroupIds">Collection group ids</param>
    public async Task ClaimOwnershipAsync(IEnumerable<long> claimedGroupIds)
    {
      // collection groups already assigned
      var assignedGroupIds = (await _collectionGroupQueries.GetAvailableCollectionGroupsAsync()).Where(g => g.OwnerId.HasValue).Select(g => g.Id);

      // Except also drops duplicates: claimed [1, 2, 2, 3] with group 2 owned leaves [1, 3].
      var toAssignGroupIds = claimedGroupIds.Except(assignedGroupIds);

      // assign the rest
      await _collectionGroupQueries.ClaimOwnershipAsync(toAssignGroupIds);
      
      // The manager is created without a reason; each entry carries "Claimed ownership" through
      // the reason passed to AuditTrail.
      var manager = await _auditTrailManagerFactory.Create(COLLECTION_GROUP_OBJECT_TYPE, null);
      var reason = new AuditTrailReasonModel{ Reason = "Claimed ownership" };

      foreach (var assignedId in toAssignGroupIds)
      {
        // The new Owner value is the logged-in user's name, with a null old value.
        manager = await AuditTrail(
          assignedId.ToString(),
          "Claimed ownership",
          null,
          _applicationContext.UserName,
          "Owner",
          reason,
          manager
          );
      }

      await manager.Save();
    }

    /// <summary>
    /// Get the Collection group data by sample number
    /// </summary>
    /// <param name="sampNo"></param>
    /// <returns></returns>
    public async Task<CollectionGroupModel> GetCollectionGroupAsync(string sampNo)
    {
      var collectionGroup = await _collectionGroupRepository.GetCollectionGroupAsync(sampNo);

      // The current user id is passed so the converter can relate the group to the logged-in user.
      return CollectionGroupConverter.ToModel(collectionGroup, _applicationContext.UserId);
    }

    /// <summary>
    /// Checks if the collection name already exists
    /// </summary>
    /// <returns>True if the collection group name exists</returns>
    public bool CheckCollectionNameExists(string name)
    {
      return _collectionGroupRepository.CheckCollectionGroupNameExists(name);
    }

    /// <summary>
    /// Deletes a collection group.
    /// </summary>
    /// <param name="collectionGroupId">The collection group ID.</param>
    /// <param name="reason">The reason for the deletion.</param>
    public async Task Delete(long collectionGroupId, AuditTrailReasonModel reason)
    {
      using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 30, 0) }, TransactionScopeAsyncFlowOption.Enabled))
      {
        // A caller may pass no reason; a default text is used so the deletion entry always has
        // one.
        if (reason == null)
        {
          reason = new AuditTrailReasonModel
          {
            Reason = "Collection group deleted"
          };
        }

        var reasonSample = new AuditTrailReasonModel
        {
          Reason = "Sample removed from the collection group"
        };

        IAuditTrailManager auditTrailManager = await _auditTrailManagerFactory.Create(COLLECTION_GROUP_OBJECT_TYPE, reason);
        IAuditTrailManager auditTrailManagerSample = await _auditTrailManagerFactory.Create(SAMPLE_OBJECT_TYPE, reasonSample);
        
        // The group is read before deletion so its name and sample list are still available for
        // the audit entries.
        var oldCollectionGroup = await _collectionGroupQueries.GetByIdAsync(collectionGroupId);

        var qBulk = new QBulk(this._applicationContext.ConnectionInfo.IsOracle);
        // The generated script runs before the repository delete, inside the same transaction
        // scope.
        qBulk.Add(_collectionGroupQueries.GenerateRemoveGroupScript(qBulk.DynamicParameters, collectionGroupId.ToString()));

        if (qBulk.Any())
        {
          await _queryExecutor.ExecuteAsync(qBulk.ToString(), qBulk.DynamicParameters);
        }

        await _collectionGroupRepository.DeleteAsync(collectionGroupId);

        auditTrailManager = await AuditTrail(collectionGroupId.ToString(), "Collection group deleted", oldCollectionGroup?.Name, null, "Name", reason, auditTrailManager, COLLECTION_GROUP_OBJECT_TYPE);

        // Samples is a comma-separated string; "S1, S2,," yields "S1" and " S2", which are
        // trimmed, and a missing group or sample list produces no entries.
        foreach (var sample in oldCollectionGroup?.Samples?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>())
        {
          // No silent reason is given, so each former sample gets a single Changed entry from the
          // group name to null.
          auditTrailManagerSample = await AuditTrail(sample.Trim(), null, oldCollectionGroup?.Name, null, "Collection group", reasonSample, auditTrailManagerSample, SAMPLE_OBJECT_TYPE);
        }

        await auditTrailManagerSample.Save();
        await auditTrailManager.Save();

        // Completing only after both saves means the deletion and its audit are committed
        // together.
        transactionScope.Complete();
      }
    }
    /// <summary>
    /// Retrieves collection groups for synching.
    /// </summary>
    /// <param name="updatedOn">The date updated on</param>
    /// <returns>Collection group synch data</returns>
    public async Task<IEnumerable<CollectionGroupModel>> GetCollectionGroupsSyncInfoAsync(DateTime? updatedOn = null)
    {
      // Select is lazy, so conversion happens when the caller enumerates the result.
      return (await _collectionGroupRepository.GetCollectionGroupsSyncInfoAsync(updatedOn))
        .Select(cg => CollectionGroupConverter.ToModel(cg, _applicationContext.UserId));
    }

    /// <summary>
    /// Synchronizes collection group data to Server System from Client System
    /// </summary>
    /// <param name="models">
    /// Collection group data.
    /// </param>
    /// <returns>
    /// Dictionary of client ids and corresponding server ids that were created.
    /// </returns>
    public async Task<Dictionary<Int64, Int64>> SyncCollectionGroupsAsync(IEnumerable<CollectionGroupModel> models)
    {
      // Each client model is kept next to its new entity so client ids can be mapped to server ids
      // after the save.
      var modelEntityPairs = new List<Tuple<CollectionGroupModel, CollectionGroup>>();

      foreach (var model in models)
      {
        // assign the current user
        model.OwnerId = this._applicationContext.UserId;
        // Creator and creation time are overwritten, so any values sent by the client are
        // discarded.
        model.CreatedBy = this._applicationContext.UserId;
        model.CreatedOn = DateTime.UtcNow;
        // The entity is obtained from the repository and filled from the model; its Id is read
        // only after SaveAsync below.
        var collectionGroupEntity = _collectionGroupRepository.Create();
        CollectionGroupConverter.PopulateEntity(model, collectionGroupEntity);
        var modelEntityPair = new Tuple<CollectionGroupModel, CollectionGroup>(model, collectionGroupEntity);
        modelEntityPairs.Add(modelEntityPair);
      }

      // A single SaveAsync persists all new groups before any audit entry is built from their Ids.
      await _collectionGroupRepository.SaveAsync();
      var reason = new AuditTrailReasonModel()
      {
        Reason = "Added collection group"
      };
      IAuditTrailManager auditTrailManager = await _auditTrailManagerFactory.Create(COLLECTION_GROUP_OBJECT_TYPE, null, false );

      foreach (var modelEntityPair in modelEntityPairs)
      {
        var collectionGroup = modelEntityPair.Item2;

        auditTrailManager = await AuditTrail(
          collectionGroup.Id.ToString(),
          "Added collection group",
          null,
          collectionGroup.Name,
          "Name",
          reason,
          auditTrailManager
          );
      }


      await auditTrailManager.Save();

      // ToDictionary throws ArgumentException if two incoming models share the same client Id.
      return modelEntityPairs.ToDictionary(
        mep => mep.Item1.Id,        // uses the client system id of collection group
        mep => mep.Item2.Id);       // uses the newly created server system id of the collection group
    }

    private void CheckModelIsNotNull(object model)
    {
      if (model == null)
      {
        throw new LogicValidationException("Model not found.");
      }
    }
    private void CheckSamplesReadyToMove(List<Tuple<string, string, string>> errors, CollectionGroupMoveToModel model, IEnumerable<CollectionGroupSampleInfoModel> samplesInfo)
    {
      Tuple<string, string, string> createErrorTuple(string sample, string description, int index) => Tuple.Create(sample, description, index.ToString());

      // A sample already in the target group is not an error; only membership in a different group
      // is, and only without ForceUpdate.
      if (!model.ForceUpdate)
        errors.AddRange(samplesInfo.Where(x => x.CollectionGroupId != null && x.CollectionGroupId != model.CollectionGroupId).Select(x => createErrorTuple(x.SampleId, "Sample is already included in other collection group", (int)PropertyChangeTypes.OtherCollectionGroup)));

      // A requested sample missing from samplesInfo is reported as not existing, whatever
      // ForceUpdate says.
      errors.AddRange(model.Samples.Where(x => !samplesInfo.Any(y => y.SampleId == x)).Select(
        x => createErrorTuple(x, "Sample does not exist", (int)PropertyChangeTypes.SampleDoesNotExists)));

      // Reviewed samples are reported even with ForceUpdate, so they can never be moved by this
      // logic.
      List<Tuple<string, string, string>> messages = samplesInfo
        ?.Where(smp => smp.IsReviewed != 0)
        .Select(x => createErrorTuple(x.SampleId, "Sample is already reviewed", (int)PropertyChangeTypes.SampleIsAlreadyReviewed))
        .ToList();

      if (messages != null && messages.Any())
        errors.AddRange(messages);
    }
  }
}
