/*
 * Drives interactive resolution of customer and job sync conflicts, and checks whether a
 * same-named QuickBooks customer or job is already linked. The processors run one shared dialog on
 * the supplied scheduler and block until it finishes. The dialog's return code decides whether the
 * item is reprocessed with the user's choice, deferred, skipped, or the sync is cancelled by an
 * exception. After reprocessing, a Complete or Errors status removes the item's ID from the
 * context's conflict list. The link resolvers find a QuickBooks record by name, then ask the web
 * service whether it is linked, marking LinkConflict when it is or when its ID is already being
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaLor.QuickBooks.Conflicts;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Models;
using MellaLor.QuickBooks.Extensions;
using System.Threading.Tasks;

namespace MellaLor.QuickBooks.Workflow
{
    public class ConflictResolver
    {
        /// <summary>
        /// Shared by both processors and kept between calls, so one dialog is reused across
        /// conflicts; only a cancel resets it to null.
        /// </summary>
        static ConflictResolutionDlg conflictDlg;

        /// <summary>
        /// The result starts as Resolved, so a Skip, or any return code not matched below, reports
        /// the conflict as resolved.
        /// </summary>
        public static ResolveConflicts<QBCustomer>.ConflictResolution CustomerProcessor(QBFacade facade, WorkflowContext workflowContext, System.Threading.Tasks.TaskScheduler scheduler, Auditable<QBCustomer> item, ProcessResolverDelegate<QBCustomer> itemProcessor)
        {
            var resolution = ResolveConflicts<QBCustomer>.ConflictResolution.Resolved;
            // The dialog work runs as a task on the given scheduler, and Wait blocks the caller
            // until it ends, so resolution is read only after the delegate sets it. The exception
            // thrown on cancel surfaces from Wait wrapped in an AggregateException.
            System.Threading.Tasks.Task.Factory.StartNew(delegate()
            {
                if (conflictDlg == null) conflictDlg = new ConflictResolutionDlg(facade);
                conflictDlg.InitConflict(workflowContext, item);
                // If ReturnValue is still Alive after InitConflict, the dialog is not shown again
                // and the choices it already holds are applied to this item.
                if (conflictDlg.ReturnValue != ReturnCodes.Alive) conflictDlg.ShowDialog();
                if (conflictDlg.ReturnValue == ReturnCodes.Cancel)
                {
                    // Dropping the dialog makes the next call build a new one.
                    conflictDlg = null;
                    workflowContext.SyncCancelled = true;  // indicate sync is cancelled due to unresolvable conflicts
                    throw new Exception(); // cancelling the conflict workflow
                }
                else if (conflictDlg.ReturnValue == ReturnCodes.Alive)
                {
                    // Stays MoreConflicts unless the reprocessing below finishes the item.
                    resolution = ResolveConflicts<QBCustomer>.ConflictResolution.MoreConflicts;
                    if (conflictDlg.ErrorType == ErrorCodes.NameIsNotUnique)
                    {
                        if (conflictDlg.CreateAsNew == true)
                        {
                            item.CreateAsNew = true;
                            // The item's customer is replaced by one built from the dialog, so the
                            // dialog's values are what get created.
                            item.Context = conflictDlg.CreateQBCustomer();
                            item.Context.ClientMetadata = conflictDlg.ClientMetadata;
                            item.ResolutionType = "Create New";
                        }
                        else
                        {
                            item.ResolutionType = "Link and Merge";
                            item.UpdateExisting = true;
                        }
                    }
                    // For length and invalid-name errors only the dialog's client metadata is
                    // copied onto the item before it is reprocessed.
                    if (conflictDlg.ErrorType == ErrorCodes.StringTooLong | conflictDlg.ErrorType == ErrorCodes.InvalidObjectName)
                    {
                        item.ResolutionType = "Link and Merge";
                        item.Context.ClientMetadata = conflictDlg.ClientMetadata;
                    }
                    // Reprocesses the item with the choice applied; the SyncStatus it leaves
                    // decides whether the conflict is finished.
                    itemProcessor(facade, workflowContext, item);
                    if (item.SyncStatus == "Complete" || item.SyncStatus == "Errors")
                    {
                        resolution = ResolveConflicts<QBCustomer>.ConflictResolution.Resolved;
                        RemoveConflict(workflowContext, item.Id);
                        // RemainingItems drops by one for each conflict finished here or skipped
                        // below.
                        workflowContext.RemainingItems -= 1;
                    }
                }
                else if (conflictDlg.ReturnValue == ReturnCodes.Next)
                {
                    // Next leaves the ID in the context's conflict list so the caller can return
                    // to it.
                    resolution = ResolveConflicts<QBCustomer>.ConflictResolution.MoveToNextConflictButComeBack;
                }
                else if (conflictDlg.ReturnValue == ReturnCodes.Skip)
                {
                    // Skip marks the item complete without syncing it and clears its link status.
                    RemoveConflict(workflowContext, item.Id);
                    item.IgnoreStatus = "Ignore";
                    item.ResolutionType = "Ignore";
                    item.SyncStatus = "Complete";
                    item.LinkStatus = string.Empty;
                    workflowContext.RemainingItems -= 1;
                }
            }, System.Threading.Tasks.Task.Factory.CancellationToken, System.Threading.Tasks.TaskCreationOptions.None, scheduler).Wait();
            return resolution;
        }

        /// <summary>
        /// Works like CustomerProcessor, but a cancel does not set SyncCancelled, RemainingItems is
        /// never changed, and no dialog metadata or new record replaces the item's context.
        /// </summary>
        public static ResolveConflicts<QBJob>.ConflictResolution JobProcessor(QBFacade facade, WorkflowContext workflowContext, System.Threading.Tasks.TaskScheduler scheduler, Auditable<QBJob> item, ProcessResolverDelegate<QBJob> itemProcessor)
        {
            var resolution = ResolveConflicts<QBJob>.ConflictResolution.Resolved;
            System.Threading.Tasks.Task.Factory.StartNew(delegate()
            {
                if (conflictDlg == null) { conflictDlg = new ConflictResolutionDlg(facade); }
                conflictDlg.InitConflict(workflowContext, item);
                if (conflictDlg.ReturnValue != ReturnCodes.Alive) { conflictDlg.ShowDialog(); }
                if (conflictDlg.ReturnValue == ReturnCodes.Cancel)
                {
                    conflictDlg = null;
                    throw new Exception();
                }
                else if (conflictDlg.ReturnValue == ReturnCodes.Alive)
                {
                    resolution = ResolveConflicts<QBJob>.ConflictResolution.MoreConflicts;
                    if (conflictDlg.ErrorType == ErrorCodes.NameIsNotUnique)
                    {
                        if (conflictDlg.CreateAsNew == true)
                        {
                            item.CreateAsNew = true;
                            item.ResolutionType = "Create New";
                            // Cleared on the shared dialog, so a later conflict shown in it starts
                            // without Create New selected.
                            conflictDlg.CreateAsNew = false;
                        }
                        else
                        {
                            item.ResolutionType = "Link and Merge";
                            item.UpdateExisting = true;
                        }
                    }
                    if (conflictDlg.ErrorType == ErrorCodes.StringTooLong | conflictDlg.ErrorType == ErrorCodes.InvalidObjectName)
                    {
                        item.ResolutionType = "Link and Merge";
                    }
                    itemProcessor(facade, workflowContext, item);
                    if (item.SyncStatus == "Complete" || item.SyncStatus == "Errors")
                    {
                        resolution = ResolveConflicts<QBJob>.ConflictResolution.Resolved;
                        RemoveConflict(workflowContext, item.Id);
                    }
                }
                else if (conflictDlg.ReturnValue == ReturnCodes.Next)
                {
                    resolution = ResolveConflicts<QBJob>.ConflictResolution.MoveToNextConflictButComeBack;
                }
                else if (conflictDlg.ReturnValue == ReturnCodes.Skip)
                {
                    RemoveConflict(workflowContext, item.Id);
                    item.IgnoreStatus = "Ignore";
                    item.ResolutionType = "Ignore";
                    item.SyncStatus = "Complete";
                    item.LinkStatus = string.Empty;
                }
            }, System.Threading.Tasks.Task.Factory.CancellationToken, System.Threading.Tasks.TaskCreationOptions.None, scheduler).Wait();
            return resolution;
        }

        /// <summary>
        /// Returns the item unchanged when no QuickBooks customer has the same name. Otherwise that
        /// customer's ID is stored as ConflictingQBID and LinkConflict is set at once if the ID is
        /// already in QbIdsProcessing, else the web service decides.
        /// </summary>
        public static Auditable<QBCustomer> CustomerLinkStatusResolver(QBFacade facade, Auditable<QBCustomer> item, IADCRequestFactory factory, WorkflowContext context)
        {
            var qbCustomer = facade.GetCustomersByName(item.Context.Name);
            if (qbCustomer == null) return item;

            item.Context.ConflictingQBID = qbCustomer.QuickBookId;
            if (context.QbIdsProcessing.Contains(qbCustomer.QuickBookId))
            {
                item.LinkStatus = WorkflowContext.LinkStatus.LinkConflict.ToString();
                return item;
            }
            var linkObj = new ItemLinkStatusRequest
            {
                EntityId = qbCustomer.QuickBookId,
                EntityType = "Client"
            };
            return SetLinkStatus(item, linkObj, factory);
        }

        /// <summary>
        /// Same steps as the customer resolver, but a job is matched by its client's QuickBooks ID
        /// and its name, and the entity type sent is Matter.
        /// </summary>
        public static Auditable<QBJob> JobLinkStatusResolver(QBFacade facade, Auditable<QBJob> item, IADCRequestFactory factory, WorkflowContext context)
        {
            var qbJobListCustomer = facade.GetQuickbooksJob(item.Context.QuickBooksClientId, item.Context.Name);
            if (qbJobListCustomer == null) return item;

            item.Context.ConflictingQBID = qbJobListCustomer.ListID.SafeGetValue();
            if (context.QbIdsProcessing.Contains(qbJobListCustomer.ListID.SafeGetValue())) 
            {
                item.LinkStatus = WorkflowContext.LinkStatus.LinkConflict.ToString();
                return item;
            }
            var linkObj = new ItemLinkStatusRequest
            {
                EntityId = qbJobListCustomer.ListID.SafeGetValue(),
                EntityType = "Matter"
            };

            return SetLinkStatus(item, linkObj, factory);
        }

        /// <summary>
        /// Asks the service for one QuickBooks record's link status. A null reply is replaced by a
        /// response built from null, so the checks below never see null. NotFound leaves the item
        /// unchanged; any other failure is thrown as an ADC exception.
        /// </summary>
        static Auditable<T> SetLinkStatus<T>(Auditable<T> item, ItemLinkStatusRequest linkObj, IADCRequestFactory factory)
        {
            var linkRequest = factory.CreateGetLinkStatusRequest();
            var request = linkRequest.SendObject<ItemLinkStatusRequest>(linkObj, null) ?? new WebServiceCallResponse(null);
            
            if (request.StatusCode == System.Net.HttpStatusCode.NotFound) return item;
            if (request.IsSuccessful)
            {
                var linkStatus = request.GetResponse<ItemLinkStatus>();
                // Example: a returned status of Linked gives LinkConflict; any other value clears
                // the link status to an empty string.
                item.LinkStatus = linkStatus.LinkStatus == WorkflowContext.LinkStatus.Linked.ToString() ? WorkflowContext.LinkStatus.LinkConflict.ToString() : string.Empty;
                return item;
            }
            else
            {
                throw MellaLor.QuickBooks.Exceptions.ADCAdminException.WebToADCException(request);
            }
        }

        /// <summary>
        /// Removes a resolved conflict and clears the apply-to-all choice once no conflicts remain.
        /// </summary>
        /// <param name="workflowContext"></param>
        /// <param name="sID"></param>
        public static void RemoveConflict(WorkflowContext workflowContext, string sID)
        {
            workflowContext.conflictIds.Remove(sID);
            if (workflowContext.conflictIds.Count == 0) workflowContext.DoThisForAll = false;
        }
    }
}
