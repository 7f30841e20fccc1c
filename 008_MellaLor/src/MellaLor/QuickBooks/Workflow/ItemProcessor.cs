/*
 * Pushes one audited customer, job, invoice or payment to QuickBooks through the facade and
 * records the outcome on the audit item. Each processor first stores its workflow context in a
 * shared static property, because SetCommonInfo reads the conflict ID list from there. On success
 * an item is marked Linked and Complete. A caught QuickBooks exception records conflict details,
 * and any other exception records error details built from the item. Success and each catch branch
 * decrement RemainingItems once, and several failure paths log the error and show a message box to
 * the user.
 */
namespace MellaLor.QuickBooks.Workflow
{
    using MellaLor.QuickBooks.ADC;
    using MellaLor.QuickBooks.Exceptions;
    using MellaLor.QuickBooks.Models;

    public class ItemProcessor
    {
        /// <summary>
        /// Static, so it is shared by all calls; a processor run with another context replaces it
        /// before the next SetCommonInfo.
        /// </summary>
        private static WorkflowContext WorkflowContext { get; set; }

        public static void CustomerProcessor(QBFacade facade, WorkflowContext workflowContext, Auditable<QBCustomer> item)
        {
            WorkflowContext = workflowContext;
            try
            {
                // The customer is updated rather than added when it already has a QuickBooks ID or
                // when UpdateExisting forces it.
                var customerExists = !string.IsNullOrEmpty(item.Context.QuickBookId) || item.UpdateExisting;

                item.Id = item.Context.Id;

                    // Whichever call runs, its returned ID is written back to the customer and
                    // then added to QbIdsProcessing.
                    item.Context.QuickBookId = customerExists ?
                            facade.UpdateCustomer(item.Context) :
                            facade.AddCustomer(item.Context, false);

                // Recorded as Create whether the customer was added or updated.
                item.OperationType = "Create";
                item.LinkStatus = "Linked";
                item.SyncStatus = "Complete";
                workflowContext.RemainingItems--;
                workflowContext.QbIdsProcessing.Add(item.Context.QuickBookId);
            }
            catch (NameExistsException nex)
            {
                // NameExists, MaxLength and InvalidCharacter failures keep the Conflicts status
                // that SetCommonInfo sets, and they show no message box.
                SetCommonInfo(item, nex);
                workflowContext.RemainingItems--;
            }
            catch (MaxLengthExceeded mex)
            {
                SetCommonInfo(item, mex);
                item.FieldName = mex.GetField;
                item.FieldLimit = mex.GetLimit;
                workflowContext.RemainingItems--;
            }
            catch (InvalidCharacter ichar)
            {
                SetCommonInfo(item, ichar);
                item.FieldName = ichar.GetField;
                item.InvalidChar = ichar.GetCharDisplayName;
                workflowContext.RemainingItems--;
            }
            catch (InvalidAddressException iaex)
            {
                SetCommonInfo(item, iaex);
                // Replaces the Conflicts status set just above, so this failure is reported as
                // Errors even though its ID is still in the conflict list.
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                // Only a null Name triggers the facade-built name; an empty Name is used as it is.
                var name = item.Context.Name ?? facade.CreateCustomerName(item.Context);
                workflowContext.Logger.ErrorFormat("Invalid address Exception syncing {0} : {1}", name, iaex.Message);
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo(string.Format("The collective address information from Firm Central exceeds the total value allowed by QuickBooks.  Firm Central customer {0} will be skipped.  Please edit the address information in Firm Central before syncing to QuickBooks", name));
            }
            catch (ObjectNotFound onfEx)
            {
                SetCommonInfo(item, onfEx);
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                var name = item.Context.Name ?? facade.CreateCustomerName(item.Context);
                workflowContext.Logger.ErrorFormat("ObjectNotFound error syncing {0} : {1}", name, onfEx.Message);
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo(string.Format("The previously synced record for {0} no longer exists within QuickBooks.  This record will be skipped.  To sync this record select the Unlink from QuickBooks option from the More Options menu from the Firm Central details page.", name));
            }
            catch (ObjectCannotBeModified ex)
            {
                SetCommonInfo(item, ex);
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                var name = item.Context.Name ?? facade.CreateCustomerName(item.Context);
                workflowContext.Logger.ErrorFormat("Unhandled Exception syncing {0} : {1}", name, ex.Message);
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo(string.Format("Attempt to modify customer {0} with a name that matches an existing QB customer name failed.", name));
            }
            catch (System.Exception uex)
            {
                var name = item.Context.Name ?? facade.CreateCustomerName(item.Context);
                // This is an exact type match, so a QBException subclass not caught above goes to
                // the else branch and is not added to the conflict list.
                if (uex.GetType() == typeof(QBException))
                {
                    SetCommonInfo(item, (QBException)uex);
                    // Any failure while building or writing this log line is swallowed, so the
                    // item still gets its status and the message box still shows.
                    try { workflowContext.Logger.ErrorFormat("{0} Exception syncing {1} : {2}", ((QBException)uex).ConflictErrorMessage.ToString(), name, uex.Message); }
                    catch { }
                }
                else
                {
                    // For a non-QuickBooks exception the fields are built from the item itself;
                    // for example, Id 42 gives the detail "Id=42".
                    item.ConflictErrorDetail = "Id=" + item.Context.Id;
                    item.ConflictErrorMessage = uex.Message;
                    item.ConflictErrorElement = "Name=" + item.Context.Name;
                    workflowContext.Logger.ErrorFormat("Unexpected Exception syncing {0} : {1}", name, uex.Message);
                }
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo(string.Format("An unexpected error occurred, customer {0} will be skipped.", name));
            }
        }

        public static void JobProcessor(QBFacade facade, WorkflowContext workflowContext, Auditable<QBJob> item)
        {
            WorkflowContext = workflowContext;
            try
            {
                // Unlike the customer path, existence here depends only on the QuickBooks ID.
                var jobExists = !string.IsNullOrEmpty(item.Context.QuickBooksId);

                item.Id = item.Context.Id;

                    // A job is added only when it has no QuickBooks ID and UpdateExisting is
                    // false; otherwise it is updated. With no ID but UpdateExisting true, the job
                    // is updated yet still recorded as Create below.
                    item.Context.QuickBooksId = (!jobExists && !item.UpdateExisting) ?
                            facade.AddJobInQB(item.Context) :
                            facade.UpdateJobInQB(item.Context, true);

                item.OperationType = jobExists ? "Update" : "Create";
                item.LinkStatus = "Linked";
                item.SyncStatus = "Complete";
                workflowContext.RemainingItems--;
                workflowContext.QbIdsProcessing.Add(item.Context.QuickBooksId);

            }
            catch (NameExistsException nex)
            {
                SetCommonInfo(item, nex);
                workflowContext.RemainingItems--;
            }
            catch (MaxLengthExceeded mex)
            {
                SetCommonInfo(item, mex);
                item.FieldName = mex.GetField;
                item.FieldLimit = mex.GetLimit;
                workflowContext.RemainingItems--;
            }
            catch (InvalidCharacter ichar)
            {
                SetCommonInfo(item, ichar);
                item.FieldName = ichar.GetField;
                item.InvalidChar = ichar.GetCharDisplayName;
                // Unlike the customer path, the job path also records the field limit for an
                // invalid character.
                item.FieldLimit = ichar.GetLimit;
                workflowContext.RemainingItems--;
            }
            catch (ObjectNotFound onfEx)
            {
                SetCommonInfo(item, onfEx);
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo("The previously synced record no longer exists within QuickBooks.  This record will be skipped.  To sync this record select the Unlink from QuickBooks option from the More Options menu from the Firm Central details page.");
            }
            catch (ObjectCannotBeModified ex)
            {
                SetCommonInfo(item, ex);
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                workflowContext.Logger.ErrorFormat("Unhandled Exception syncing {0} : {1}", item.Context.Name, ex.Message);
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo(string.Format("Attempt to modify job {0} with a name that matches an existing QB job name failed.", item.Context.Name));
            }
            catch (System.Exception ex)
            {
                // Exact type match, as in the customer path; the Errors status set below replaces
                // the Conflicts status that SetCommonInfo sets.
                if (ex.GetType() == typeof(QBException))
                    SetCommonInfo(item, (QBException)ex);
                else
                {
                    item.ConflictErrorDetail = "Id=" + item.Context.Id;
                    item.ConflictErrorMessage = ex.Message;
                    item.ConflictErrorElement = item.Context.Name;
                }
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                workflowContext.Logger.ErrorFormat("Unhandled Exception syncing {0} : {1}", item.Context.Name, ex.Message);
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo(string.Format("An unexpected error occurred, job {0} will be skipped.", item.Context.Name));
            }
        }
        public static void InvoiceProcessor(QBFacade facade, WorkflowContext workflowContext, Auditable<QBInvoice> item)
        {
            WorkflowContext = workflowContext;
            try
            {
                // In reversal mode invoices are voided rather than added.
                if (workflowContext.ReverseInvoices)
                {
                    // Voiding needs the QuickBooks invoice ID. Without it, a plain exception sends
                    // the item to the Errors path, with the reversal ID in the message.
                    if (string.IsNullOrEmpty(item.Context.QuickBooksInvoiceId))
                        throw new System.Exception(string.Format("Cannot void invoce.  No QuickBooks ID provided.  Reversal ID: {0}", item.Context.Id));

                    facade.VoidInvoice(item.Context);
                    workflowContext.RemainingItems--;
                }
                else
                {
                    // The new QuickBooks ID is read back from the invoice after the add. If it is
                    // still empty, an exception with no message sends the item to the Errors path.
                    facade.AddInvoice(item.Context, workflowContext.LineItemTypes);
                    if (string.IsNullOrEmpty(item.Context.QuickBooksInvoiceId))
                        throw new System.Exception();

                    workflowContext.RemainingItems--;
                }
                // Both the void and the add are recorded as Create.
                item.ResolutionType = "Create";
                item.LinkStatus = "Linked";
                item.SyncStatus = "Complete";

            }
            catch (System.Exception ex)
            {
                // All invoice failures come here. An exact QBException is added to the conflict
                // list, but the status set below is still Errors; other exceptions use the display
                // number as the error element.
                if (ex.GetType() == typeof(QBException))
                    SetCommonInfo(item, (QBException)ex);
                else
                {
                    
                    item.ConflictErrorDetail = "Id=" + item.Context.Id;
                    item.ConflictErrorMessage = ex.Message;
                    item.ConflictErrorElement = item.Context.InvoiceDisplayNumber;
                }
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                workflowContext.Logger.ErrorFormat("Unhandled Exception syncing {0} : {1}", item.Context.Id, ex.Message);
                MellaLor.Utilities.UI.PaMessageBox.ShowInfo(string.Format("An unexpected error occurred, invoice {0} will be skipped.", item.Context.InvoiceDisplayNumber));
            }
        }

        public static void PaymentProcessor(QBFacade facade, WorkflowContext workflowContext, Auditable<QBPayment> item)
        {
            WorkflowContext = workflowContext;
            try
            {
                // A missing transaction type is not ReversalPayment, so the catch below still runs
                // the duplicate check for it.
                if (string.IsNullOrEmpty(item.Context.TransactionType))
                    throw new System.ArgumentNullException("item", "Transaction Type is not specified.  Cannot process this payment.");

                // The target invoice must already exist in QuickBooks for this customer and job
                // before a payment or a reversal is applied.
                if (!facade.InvoiceExists(item.Context.CustomerId, item.Context.JobId, item.Context.QuickBooksInvoiceId))
                    throw new System.Exception(string.Format("QuickBooks Invoice {0} doesn't exist.", item.Context.QuickBooksInvoiceId));
                if (string.Equals(item.Context.TransactionType, "ReversalPayment", System.StringComparison.OrdinalIgnoreCase))
                {
                    // A reversal with no payment ID takes the ID that the workflow context finds
                    // for this payment; if the lookup also gives nothing, the reversal fails.
                    if (string.IsNullOrEmpty(item.Context.Id))
                        item.Context.Id = workflowContext.GetQBPaymentIDForReversal(item.Context);

                    if (string.IsNullOrEmpty(item.Context.Id))
                        throw new System.Exception(string.Format("Payment for reversal cannot be found.  Cannot process this reversal.  Reversal ID: {0}", item.Context.PaymentId));

                   // Credit and WriteOff reversals delete a credit memo; every other form deletes
                   // a payment.
                   if (item.Context.PaymentForm == "Credit" || item.Context.PaymentForm == "WriteOff")
                       facade.DeleteCreditMemo(item.Context);
                   else
                       facade.DeletePayment(item.Context);
                   item.ResolutionType = "Create";
                   item.LinkStatus = "Linked";
                   item.SyncStatus = "Complete";
                   workflowContext.RemainingItems--;
                    
                }
                else
                {
                    if (item.Context.PaymentForm == "Credit")
                    {
                        // Credits and write-offs become credit memos that use the item ID of the
                        // line item type whose key matches the form, compared case-insensitively.
                        var paymentTypeItem = workflowContext.LineItemTypes.Find(itype => string.Equals(itype.Key, "Credit", System.StringComparison.OrdinalIgnoreCase));
                        workflowContext.AddProcessedPayment(facade.AddCreditMemo(item.Context, paymentTypeItem.ItemId));
                    }
                    else if (item.Context.PaymentForm == "WriteOff")
                    {
                        var paymentTypeItem = workflowContext.LineItemTypes.Find(itype => string.Equals(itype.Key, "WriteOff", System.StringComparison.OrdinalIgnoreCase));
                        workflowContext.AddProcessedPayment(facade.AddCreditMemo(item.Context, paymentTypeItem.ItemId));
                    }
                    else
                        workflowContext.AddProcessedPayment(facade.AddPayment(item.Context));

                    // As with invoices, the new ID is read back from the payment after the add,
                    // and an empty ID is turned into an error.
                    if (string.IsNullOrEmpty(item.Context.Id))
                        throw new System.Exception();

                    item.ResolutionType = "Create";
                    item.LinkStatus = "Linked";
                    item.SyncStatus = "Complete";
                    workflowContext.RemainingItems--;
                }
            }
            catch (System.Exception ex)
            {
                // For anything other than a reversal, a failure is first checked against
                // QuickBooks for a duplicate payment. If one is found, its ID is adopted and the
                // item is completed, returning before any error fields are set.
                if (!string.Equals(item.Context.TransactionType, "ReversalPayment", System.StringComparison.OrdinalIgnoreCase))
                {
                    string existingId = facade.CheckForDupPaymentIfOver(item.Context);
                    if (!string.IsNullOrEmpty(existingId))
                    {
                        item.Context.Id = existingId;
                        item.ResolutionType = "Create";
                        item.LinkStatus = "Linked";
                        item.SyncStatus = "Complete";
                        workflowContext.RemainingItems--;
                        return;
                    }
                }
                // Exact QBException match, with the status ending as Errors; unlike the other
                // processors, payment failures show no message box.
                if (ex.GetType() == typeof(QBException))
                    SetCommonInfo(item, (QBException)ex);
                else
                {
                    
                    item.ConflictErrorDetail = "Id=" + item.Context.Id;
                    item.ConflictErrorMessage = ex.Message;
                    item.ConflictErrorElement = item.Context.PaymentForm;
                }
                item.SyncStatus = "Errors";
                workflowContext.RemainingItems--;
                workflowContext.Logger.ErrorFormat("Unhandled Exception syncing {0} : {1}", item.Context.Id, ex.Message);
            }
            
        }


        /// <summary>
        /// Adds the item ID to the shared conflict list, skipping duplicates, then sets Conflicts
        /// and copies the four conflict fields, with the code converted to text. It needs the
        /// static WorkflowContext set by the calling processor. A caller that sets SyncStatus
        /// afterward replaces Conflicts.
        /// </summary>
        private static void SetCommonInfo<T>(Auditable<T> item, QBException ex)
        {
            if (!WorkflowContext.conflictIds.Contains(item.Id))
                WorkflowContext.conflictIds.Add(item.Id);

            item.SyncStatus = "Conflicts";
            item.ConflictErrorCode = ex.ConflictErrorCode.ToString();
            item.ConflictErrorElement = ex.ConflictErrorElement;
            item.ConflictErrorMessage = ex.ConflictErrorMessage;
            item.ConflictErrorDetail = ex.ConflictErrorDetail;
        }
    }
}
