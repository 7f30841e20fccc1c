/*
 * Wraps a QuickBooks QBFC session so callers can read and write customers, jobs, invoices,
 * payments, credit memos, accounts, payment methods and service items through app models. Almost
 * every public operation follows the same path: run the error-recovery check, build a fresh
 * message set with GetMessageSetRequest, append one request, send it with DoRequests, and walk the
 * ResponseList to map the returned rows back onto models or ids. Jobs are stored as customer
 * records whose ParentRef points at the client, so the customer query and add/modify requests
 * serve both. Modify builders first read the saved record to get its ListID and EditSequence. All
 * calls share one session manager, a static logger and the configured name display format.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using log4net;
using MellaLor.QuickBooks.Models;
using MellaLor.QuickBooks.Workflow;
using MellaLor.QuickBooks.Exceptions;
using QBFC13Lib;
using MellaLor.QuickBooks.Extensions;

namespace MellaLor.QuickBooks
{
    /// <summary>
    /// Every method builds and sends its own message set, so one call never leaves requests behind
    /// that a later call would send along with its own.
    /// </summary>
    public class QBFacade
    {
        /// <summary>
        /// Session passed in by the caller; every DoRequests and CreateMsgSetRequest call in this
        /// class goes through it.
        /// </summary>
        private readonly QBSessionManager sessionManager;
        /// <summary>
        /// Static, so it is shared by every instance; constructing another facade replaces the
        /// logger used by all of them.
        /// </summary>
        public static ILog Logger { get; private set; }
        /// <summary>
        /// Chooses how CreateCustomerName builds a display name for customers that have no company
        /// name.
        /// </summary>
        CustomerNameDisplayFormat _nameFormat { get; set; }

        /// <summary>
        /// QuickBooks initialize constructor.
        /// </summary>
        /// <param name="sessionMgr">QuickBooks session manager</param>
        public QBFacade(QBSessionManager sessionMgr, ILog logger, CustomerNameDisplayFormat nameFormat)
        {
            sessionManager = sessionMgr;
            // Assigns the shared static logger, not a per-instance one.
            QBFacade.Logger = logger;
            _nameFormat = nameFormat;
        }
        #region Customer
        /// <summary>
        /// This function will return all customers available in QB DB.
        /// </summary>
        /// <returns>List of customers</returns>
        public IList<QBCustomer> GetAllCustomers()
        {
            // Sends an unfiltered customer query and converts every returned row with
            // CreateCustomer; because jobs are customer records, the list holds jobs as well as
            // top-level customers.
            QBFacade.Logger.Info("Get all customers.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);
            // Stays empty, rather than null, when nothing usable comes back, so callers can
            // enumerate the result without a null check.
            var PrimaryCustomers = new List<QBCustomer>();
            IMsgSetRequest requestMsgSet = this.GetMessageSetRequest();
            // The query is appended with no filter, so QuickBooks returns every customer record.
            requestMsgSet.AppendCustomerQueryRq();
            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            // A null response set triggers exactly one resend of the same request set; a second
            // null falls through to the empty-list return below.
            if (responseMsgSet == null)
            {
                responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            }

            if (responseMsgSet == null || responseMsgSet.ResponseList == null)
            {
                return PrimaryCustomers;
            }

            for (int ctr = 0; ctr < responseMsgSet.ResponseList.Count; ctr++)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(ctr);
                // Any non-negative status code is treated as usable, so responses with a non-zero
                // but non-negative status still contribute their rows when Detail is present.
                if (qbResponse.StatusCode >= 0)
                {
                    if (qbResponse.Detail != null)
                    {
                        var qbCustomers = (ICustomerRetList)qbResponse.Detail;
                        for (var exCtr = 0; exCtr < qbCustomers.Count; exCtr++)
                        {
                            PrimaryCustomers.Add(CreateCustomer(qbCustomers.GetAt(exCtr)));
                        }
                    }
                }
            }

            Logger.InfoFormat("Was received {0} customers.", PrimaryCustomers.Count);
            return PrimaryCustomers;
        }

        /// <summary>
        /// Queries a single customer by ListID and returns it as a QBCustomer, or null when no
        /// response is usable; it follows the same resend-once pattern as GetAllCustomers.
        /// </summary>
        public QBCustomer GetCustomerByID(string QBID)
        {
            QBFacade.Logger.Info("Get Customer by ID.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();
            ICustomerQuery CustomerQ = requestMsgSet.AppendCustomerQueryRq();
            // Filtering by ListID means at most the one matching record is expected back.
            CustomerQ.ORCustomerListQuery.ListIDList.Add(QBID);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            if (responseMsgSet == null)
            {
                responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            }

            if (responseMsgSet == null || responseMsgSet.ResponseList == null)
            {
                return null;
            }

            for (var i = 0; i < responseMsgSet.ResponseList.Count; i++)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(i);
                if (qbResponse.StatusCode >= 0 && qbResponse.Detail != null && qbResponse.Type.GetValue() == (short)ENResponseType.rtCustomerQueryRs)
                {
                    var qbCustomers = (ICustomerRetList)qbResponse.Detail;
                    // Only the first row of the first matching customer-query response is
                    // converted.
                    return CreateCustomer(qbCustomers.GetAt(0));
                }
            }

            return null;
        }

        /// <summary>
        /// Looks the customer up by its QuickBooks full name through GetCustomersByDisplayName and
        /// converts the raw row; a null or empty name returns null without sending any request.
        /// </summary>
        public QBCustomer GetCustomersByName(string Name)
        {
            QBFacade.Logger.Info("Get Customer by Name.");
            if (string.IsNullOrEmpty(Name))
            {
                return null;
            }
            var customerRet = GetCustomersByDisplayName(Name);
            if(customerRet != null)
            {
                return CreateCustomer(customerRet);
            }
            else
            {
                return null;
            }
            
        }

        /// <summary>
        /// Returns the raw ICustomerRet matching a full name, used where later steps need
        /// QuickBooks fields such as ListID and EditSequence rather than the converted model.
        /// </summary>
        public ICustomerRet GetCustomersByDisplayName(string DisplayName)
        {
            QBFacade.Logger.Info("Get Customer by Display Name.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();
            ICustomerQuery CustomerQ = requestMsgSet.AppendCustomerQueryRq();
            // FullNameList matches the complete QuickBooks name, which for a job includes its
            // parent as "Parent:Job", so a bare job name does not match a job here.
            CustomerQ.ORCustomerListQuery.FullNameList.Add(DisplayName);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            if (responseMsgSet == null)
            {
                responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            }

            if (responseMsgSet == null || responseMsgSet.ResponseList == null)
            {
                return null;
            }

            for (var i = 0; i < responseMsgSet.ResponseList.Count; i++)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(i);
                if (qbResponse.StatusCode >= 0 && qbResponse.Detail != null && qbResponse.Type.GetValue() == (short)ENResponseType.rtCustomerQueryRs)
                {
                    var qbCustomers = (ICustomerRetList)qbResponse.Detail;
                    return qbCustomers.GetAt(0);
                }
            }
            return null;
        }

        /// <summary>
        /// Decides whether a payment against an invoice was already recorded: it returns the TxnID
        /// of a linked transaction whose amount equals the payment, or an empty string when the
        /// invoice still has enough balance, nothing matches, or any exception occurs.
        /// </summary>
        public string CheckForDupPaymentIfOver(QBPayment payment)
        {
            QBFacade.Logger.Info("Check for duplicate Payment");

            // Starts as the invoice TxnID and is used only as the query key; the method returns
            // either a linked TxnID or an empty string.
            string bResult = payment.QuickBooksInvoiceId;
            double dPaymentAmount = (double)payment.TotalAmount;
            double dBalanceRemaining = 0;

            try
            {
                // Check error recovery
                QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);
                IMsgSetRequest requestMsgSet = GetMessageSetRequest();

                IInvoiceQuery invoiceQuery = requestMsgSet.AppendInvoiceQueryRq();
                invoiceQuery.IncludeLineItems.SetValue(true);
                // Linked transactions are requested so the payments already applied to the invoice
                // are in the response and can be compared below.
                invoiceQuery.IncludeLinkedTxns.SetValue(true);
                invoiceQuery.ORInvoiceQuery.TxnIDList.Add(bResult);
                IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
                if (responseMsgSet == null)
                {
                    responseMsgSet = sessionManager.DoRequests(requestMsgSet);
                }

                for (int i = 0; i < responseMsgSet.ResponseList.Count; i++)
                {
                    IResponse response = responseMsgSet.ResponseList.GetAt(i);
                    if ((response.StatusCode >= 0) && (response.Detail != null) && (response.Type.GetValue() == (short)ENResponseType.rtInvoiceQueryRs))
                    {
                        IInvoiceRetList lists = (IInvoiceRetList)response.Detail;
                        IInvoiceRet ret = lists.GetAt(0);
                        dBalanceRemaining = ret.BalanceRemaining.GetValue();
                        // Example: payment 100 against an invoice with 40 remaining falls through
                        // to the linked-transaction scan; with 150 remaining the payment still
                        // fits, so no duplicate is assumed and an empty string is returned.
                        if (dBalanceRemaining >= dPaymentAmount)
                        {
                            return string.Empty;
                        }
                        // No linked transactions means nothing to compare against, so the loop
                        // stops and the method returns an empty string.
                        if (ret.LinkedTxnList == null)
                        {
                            break;
                        }
                        // Example: payment 100 and a linked payment stored as -100; Math.Abs gives
                        // 100, the amounts are equal, and that payment's TxnID is returned. The
                        // comparison is exact on doubles.
                        for (int j = 0; j < ret.LinkedTxnList.Count; j++)
                        {
                            ILinkedTxn linkedTxn = ret.LinkedTxnList.GetAt(j);
                            string sTxnId = linkedTxn.TxnID.GetValue();
                            double dAmount = (double)linkedTxn.Amount.GetValue();

                            //  Total amount must match the absolute amount of the line item
                            if (dPaymentAmount == Math.Abs(dAmount))
                            {
                                return sTxnId;
                            }
                        }
                        // Only the first invoice-query response is examined; once it has been
                        // scanned the outer loop ends.
                        break;
                    }
                }

                // Clear the message set request
                requestMsgSet.ClearRequests();
            }
            catch (Exception ex)
            {
                // Any failure, including a failed query, is only logged, and the method then
                // reports no duplicate by returning an empty string.
                Logger.Error(ex);
            }
            return string.Empty;
        }

        #endregion

        #region Job

        /// <summary>
        /// Fetches the whole customer list and keeps records whose ParentQBId equals the given id,
        /// so every call costs a full customer query. Comparison is exact and case-sensitive.
        /// </summary>
        public IList<QBCustomer> GetJobsByCustomer(string sID)
        {
            return GetAllCustomers().Where(customer => customer.ParentQBId != null && customer.ParentQBId.Equals(sID)).ToList();
        }

        public IList<QBCustomer> GetJobsByName(string customerID, string sDisplayName)
        {
            var jobs = new List<QBCustomer>();
            IList<QBCustomer> custServices = GetJobsByCustomer(customerID);
            foreach (QBCustomer job in custServices)
            {
                // Match on the job's Name is exact and case-sensitive; a null sDisplayName throws
                // NullReferenceException once any job is present.
                if (sDisplayName.Equals(job.Name))
                {
                    jobs.Add(job);
                }
            }
            return jobs;
        }

        /// <summary>
        /// Gets the Quickbooks customer object.
        /// </summary>
        /// <param name="QBID">The Quickbooks ID of the client.</param>
        /// <returns></returns>
        public ICustomerRet GetQuickbooksCustomer(string QBID)
        {
            // Same ListID lookup as GetCustomerByID but returns the raw ICustomerRet, which the
            // modify builders need for its ListID and EditSequence.
            QBFacade.Logger.Info("Get QuickBooks customer by ID.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();
            ICustomerQuery CustomerQ = requestMsgSet.AppendCustomerQueryRq();
            CustomerQ.ORCustomerListQuery.ListIDList.Add(QBID);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            if (responseMsgSet == null)
            {
                responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            }

            if (responseMsgSet == null || responseMsgSet.ResponseList == null)
            {
                return null;
            }

            for (var i = 0; i < responseMsgSet.ResponseList.Count; i++)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(i);
                if (qbResponse.StatusCode >= 0 && qbResponse.Detail != null && qbResponse.Type.GetValue() == (short)ENResponseType.rtCustomerQueryRs)
                {
                    var qbCustomers = (ICustomerRetList)qbResponse.Detail;
                    return qbCustomers.GetAt(0);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the Quickbooks job by ID.
        /// </summary>
        /// <param name="customerId">The customer's Quickbooks ID</param>
        /// <param name="jobName">Name of the job.</param>
        /// <returns></returns>
        public ICustomerRet GetQuickbooksJob(string customerId, string jobName)
        {
            // Finds a job under a client by building the full "Parent:Job" name and then
            // confirming the job's short name case-insensitively. The parent lookup is a separate
            // round trip done before this method's own request is sent.
            QBFacade.Logger.Info("Get QuickBooks Job by customer Id and job Name.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();
            ICustomerQuery CustomerQ = requestMsgSet.AppendCustomerQueryRq();
            //Use this for enterprise.
            var customer = GetQuickbooksCustomer(customerId);
            // Example: client named "Acme" and jobName "Audit" give the full name "Acme:Audit". If
            // customerId does not resolve, GetQuickbooksCustomer returns null and this line throws
            // NullReferenceException.
            CustomerQ.ORCustomerListQuery.FullNameList.Add(string.Join(":", new[] { customer.Name.SafeGetValue(), jobName }));

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            if (responseMsgSet == null)
            {
                responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            }

            if (responseMsgSet == null || responseMsgSet.ResponseList == null)
            {
                return null;
            }

            for (var i = 0; i < responseMsgSet.ResponseList.Count; i++)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(i);
                if (qbResponse.StatusCode >= 0 && qbResponse.Detail != null && qbResponse.Type.GetValue() == (short)ENResponseType.rtCustomerQueryRs)
                {
                    var qbCustomers = (ICustomerRetList)qbResponse.Detail;
                    for (int j = 0; j < qbCustomers.Count; j++)
                    {
                        var qbCustomer = qbCustomers.GetAt(j);
                        // The short Name (without the parent part) is compared ignoring case, so
                        // "audit" matches a job named "Audit".
                        if (qbCustomer != null && string.Equals(qbCustomer.Name.SafeGetValue(), jobName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return qbCustomer;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This function will addupdate a customer in QB.
        /// </summary>
        /// <param name="customer">Customer object.</param>
        /// <param name="bUpdateDisplayName"></param>
        /// <returns></returns>
        public string AddCustomer(QBCustomer customer, bool bUpdateDisplayName = false)
        {
            // Adds a customer and returns the new ListID from HandleCustomerResponse, or null when
            // no add response carries a customer row.
            QBFacade.Logger.Info("Add customer in QB.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            // May overwrite customer.Name with a generated name before sending, so the caller's
            // object can change.
            BuildCustomerAddRq(requestMsgSet, customer, bUpdateDisplayName);

            return HandleCustomerResponse(requestMsgSet, customer);
        }

        /// <summary>
        /// Modifies an existing customer and returns its ListID; the request builder may throw
        /// ObjectNotFound before anything is sent if the customer cannot be found.
        /// </summary>
        public string UpdateCustomer(QBCustomer customer)
        {
            QBFacade.Logger.Info("Update customer in QB.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            // Builds the modify request only after reading the saved record, since ListID and
            // EditSequence come from that read.
            BuildCustomerModifyRq(requestMsgSet, customer);

            return HandleCustomerResponse(requestMsgSet, customer);
        }

        /// <summary>
        /// Sends an already built customer add or modify request and returns the ListID of the
        /// first add/mod response that carries a customer row, or null if none does.
        /// </summary>
        public string HandleCustomerResponse(IMsgSetRequest msgSet, QBCustomer customer)
        {
            // Placeholder only; it is replaced by the converted row before it is used.
            var qbCustomer = new QBCustomer();
            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(msgSet);
            if (responseMsgSet.ResponseList == null)
            {
                return null;
            }

            for (var ctr = 0; ctr < responseMsgSet.ResponseList.Count; ctr++)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(ctr);
                // A non-OK response is logged with the customer's name and handed to
                // ErrorHandling.GenerateError; if that returns, the loop moves on to the next
                // response.
                if (qbResponse.StatusCode != (int)StatusCode.StatusOK)
                {
                    QBFacade.Logger.ErrorFormat("AddCustomer: {0}, StatusMessage:{1}", customer.Name, qbResponse.StatusMessage);
                    ErrorHandling.GenerateError(qbResponse);
                }
                else if (qbResponse.Detail != null)
                {
                    if (qbResponse.Type.GetValue() == (int)ENResponseType.rtCustomerAddRs || qbResponse.Type.GetValue() == (int)ENResponseType.rtCustomerModRs)
                    {

                        var qbCustomerObj = (ICustomerRet)qbResponse.Detail;
                        qbCustomer = CreateCustomer(qbCustomerObj);
                        // The ListID is read through CreateCustomer's mapping of the returned row.
                        return qbCustomer.QuickBookId;

                    }//Customer add response
                }//not null qbResponse.Detail
            }
            return null;
        }



        /// <summary>
        /// Maps a QuickBooks customer row to QBCustomer; both QuickBookId and Id receive the
        /// ListID, and ShippingAddress is filled from the QuickBooks BillAddress.
        /// </summary>
        private QBCustomer CreateCustomer(ICustomerRet currentCustomer)
        {
            var customer = new QBCustomer
            {
                Name = currentCustomer.Name.SafeGetValue(),
                QuickBookId = currentCustomer.ListID.SafeGetValue(),
                CompanyName = currentCustomer.CompanyName.SafeGetValue(),
                FirstName = currentCustomer.FirstName.SafeGetValue(),
                MiddleName = currentCustomer.MiddleName.SafeGetValue(),
                LastName = currentCustomer.LastName.SafeGetValue(),
                Suffix = currentCustomer.Suffix.SafeGetValue(),
                Id = currentCustomer.ListID.SafeGetValue(),
                ShippingAddress = CreateQBAddress(currentCustomer.BillAddress),
                Phone = currentCustomer.Phone.SafeGetValue(),
                Email = currentCustomer.Email.SafeGetValue()
            };
            // Only job records have a ParentRef, so ParentQBId stays unset for top-level
            // customers; GetJobsByCustomer depends on this.
            if (currentCustomer.ParentRef != null)
            {
                customer.ParentQBId = currentCustomer.ParentRef.ListID.SafeGetValue();
            }
            // Prefix and Title both come from the same Salutation field.
            customer.Prefix = currentCustomer.Salutation.SafeGetValue();
            customer.Title = currentCustomer.Salutation.SafeGetValue();

            return customer;

        }
        /// <summary>
        /// Maps a QuickBooks address onto QBAddress field by field.
        /// </summary>
        public static QBAddress CreateQBAddress(IAddress address)
        {
            // A missing address yields an empty QBAddress rather than null, so callers can read
            // its properties without a null check.
            if (address == null)
            {
                return new QBAddress();
            }
            var QBaddress = new QBAddress
            {
                AddressLine1 = address.Addr1.SafeGetValue(),
                AddressLine2 = address.Addr2.SafeGetValue(),
                AddressLine3 = address.Addr3.SafeGetValue(),
                City = address.City.SafeGetValue(),
                StateCode = address.State.SafeGetValue(),
                Zip = address.PostalCode.SafeGetValue(),
                CountryCode = address.Country.SafeGetValue()
            };

            return QBaddress;
        }

        #endregion

        #region Job

        /// <summary>
        /// Adds a job as a customer record under its client and returns the new ListID, or null
        /// when no add response carries a row.
        /// </summary>
        public string AddJobInQB(QBJob job)
        {
            QBFacade.Logger.Info("Add Job in QB.");
            // A missing client id is only logged; the request is still built and sent.
            if (job.ClientContactId == null)
            {
                Logger.ErrorFormat("No client for matter: {0}, ID: {1}. Cannot sync.", job.Name, job.Id);
            }
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            BuildJobAddRq(requestMsgSet, job);

            return HandlejobResponse(requestMsgSet, job);
        }

        /// <summary>
        /// Modifies an existing job and returns its ListID; the builder throws ObjectNotFound if
        /// the job cannot be located.
        /// </summary>
        public string UpdateJobInQB(QBJob job, bool updateName = false)
        {
            QBFacade.Logger.Info("Update Job in QB.");
            if (job.ClientContactId == null)
            {
                Logger.ErrorFormat("No client for matter: {0}, ID: {1}. Cannot sync.", job.Name, job.Id);
            }
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            // Renames the job only when updateName is true; the parent reference is always resent.
            BuildJobModifyRq(requestMsgSet, job, updateName);

            return HandlejobResponse(requestMsgSet, job);
        }

        /// <summary>
        /// Sends a job add or modify request; on the first add/mod response with a row, it copies
        /// the QuickBooks values into the passed job and returns its ListID.
        /// </summary>
        public string HandlejobResponse(IMsgSetRequest msgSet, QBJob job)
        {
            IMsgSetResponse responseMsgSet;
            responseMsgSet = sessionManager.DoRequests(msgSet);

            if (responseMsgSet.ResponseList == null)
            {
                return null;
            }
            // Reads the first response before the loop; the loop reads it again at index zero.
            IResponse qbResponse = responseMsgSet.ResponseList.GetAt(0);

            for (var ctr = 0; ctr < responseMsgSet.ResponseList.Count; ctr++)
            {
                qbResponse = responseMsgSet.ResponseList.GetAt(ctr);
                if (qbResponse.StatusCode != (int)StatusCode.StatusOK)
                {
                    Logger.ErrorFormat("AddJob: {0}; Status message: {1}", job.Name, qbResponse.StatusMessage);
                    ErrorHandling.GenerateError(qbResponse);
                }
                else if (qbResponse.Detail != null)
                {
                    if (qbResponse.Type.GetValue() == (int)ENResponseType.rtCustomerAddRs || qbResponse.Type.GetValue() == (int)ENResponseType.rtCustomerModRs)
                    {
                        var qbResponseObj = (ICustomerRet)qbResponse.Detail;
                        // Mutates the caller's job object in place with the QuickBooks id, client
                        // id, name and status.
                        var updatedJob = UpdateJobfromQuickbooksObj(qbResponseObj, job);
                        return updatedJob.QuickBooksId;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Invoice
        /// <summary>
        /// Voids the invoice identified by QuickBooksInvoiceId; a non-OK status on the first
        /// response is logged as a warning and thrown as QBException.
        /// </summary>
        public void VoidInvoice(QBInvoice invoice)
        {
            QBFacade.Logger.Info("Void Invoice");
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();
            var txnVoidRq = requestMsgSet.AppendTxnVoidRq();
            txnVoidRq.TxnID.SetValue(invoice.QuickBooksInvoiceId);
            txnVoidRq.TxnVoidType.SetValue(ENTxnVoidType.tvtInvoice);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);

            // An empty or missing response list returns silently, without signalling failure.
            if (responseMsgSet.ResponseList != null && responseMsgSet.ResponseList.Count > 0)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(0);
                if (qbResponse.StatusCode != (int)StatusCode.StatusOK)
                {
                    Logger.Warn(qbResponse.StatusMessage);
                    throw new QBException(qbResponse);
                }
            }


        }

        /// <summary>
        /// Adds an invoice for the job in requestInvoice.JobId, with one line per line item, and
        /// writes the new TxnID back into requestInvoice.
        /// </summary>
        public void AddInvoice(QBInvoice requestInvoice, IEnumerable<ADCItemType> itemTypes)
        {
            QBFacade.Logger.Info("Add Invoice.");
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();
            IInvoiceAdd invoiceAddRq = requestMsgSet.AppendInvoiceAddRq();
            invoiceAddRq.CustomerRef.ListID.SetValue(requestInvoice.JobId);
            invoiceAddRq.RefNumber.SetValue(requestInvoice.InvoiceDisplayNumber);

            //add line items
            foreach (QBLineItem item in requestInvoice.LineItems)
            {
                var lineItemToAdd = invoiceAddRq.ORInvoiceLineAddList.Append();

                // Each line's ItemType must match an ItemType name exactly; with no match, First
                // throws InvalidOperationException before anything is sent.
                var qbItem = itemTypes.First(it => item.ItemType == it.Name);
                lineItemToAdd.InvoiceLineAdd.ItemRef.ListID.SetValue(qbItem.ItemId);
                lineItemToAdd.InvoiceLineAdd.Desc.SetValue(item.Description);
                lineItemToAdd.InvoiceLineAdd.Amount.SetValue(item.Amount);
            }

            invoiceAddRq.TxnDate.SetValue(requestInvoice.InvoiceDate);
            // Error recovery is checked a second time just before sending, after the request has
            // been fully built.
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            if (responseMsgSet.ResponseList == null)
            {
                return;
            }
            for (var ctr = 0; ctr < responseMsgSet.ResponseList.Count; ctr++)
            {
                IResponse qbResponse = responseMsgSet.ResponseList.GetAt(ctr);
                if (qbResponse.StatusCode != (int)StatusCode.StatusOK)
                {
                    Logger.ErrorFormat("AddInvoice. Status message: {0}", qbResponse.StatusMessage);
                    ErrorHandling.GenerateError(qbResponse);
                }
                else if (qbResponse.Detail != null)
                {
                    if (qbResponse.Type.GetValue() == (short)ENResponseType.rtInvoiceAddRs)
                    {
                        var qbInvoice = (IInvoiceRet)qbResponse.Detail;
                        // Only an invoice-add response with detail updates requestInvoice; non-OK
                        // responses go to ErrorHandling.GenerateError instead.
                        UpdateInvoiceFromQBObj(qbInvoice, requestInvoice);
                    }
                }
            }
        }

        /// <summary>
        /// Queries by TxnID only and reports existence as an OK status on the first response; a
        /// missing response list counts as not existing.
        /// </summary>
        public bool InvoiceExists(string clientid, string jobid, string invoiceID)
        {
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);

            // Check  to see if an invoice exists
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();
            var invoiceQuery = requestMsgSet.AppendInvoiceQueryRq();
            invoiceQuery.ORInvoiceQuery.TxnIDList.Add(invoiceID);

            // Send the request.
            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            if (responseMsgSet.ResponseList == null)
            {
                return false;
            }

            var qbResponse = responseMsgSet.ResponseList.GetAt(0);
            // Any non-OK status, for example when no invoice has that TxnID, returns false.
            return qbResponse.StatusCode == (int)StatusCode.StatusOK;
        }

        /// <summary>
        /// Returns the ListID of the accounts-receivable account on the invoice, which AddPayment
        /// and AddCreditMemo use as a precondition and, for credit memos, as the account to post
        /// to.
        /// </summary>
        public string InvoiceAccount(string invoiceID)
        {
            QBFacade.Logger.Info("Invoice Account.");
            // Check error recovery
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            var invoiceQueryInvoice = requestMsgSet.AppendInvoiceQueryRq();
            invoiceQueryInvoice.ORInvoiceQuery.TxnIDList.Add(invoiceID);
            IMsgSetResponse responseMsg = sessionManager.DoRequests(requestMsgSet);
            if (responseMsg.ResponseList == null)
            {
                return null;
            }
            var response = responseMsg.ResponseList.GetAt(0);
            // Unlike InvoiceExists, a non-OK status here throws QBException instead of returning a
            // value.
            if (response.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(response.StatusMessage);
                throw new QBException(response);
            }

            if (response.Detail != null
                && response.Type.GetValue() == (short)ENResponseType.rtInvoiceQueryRs)
            {
                var qbInvoiceObj = (IInvoiceRetList)response.Detail;
                // Only the first returned invoice is read; an empty list gives null, which callers
                // treat as failure.
                return qbInvoiceObj.Count > 0 ? qbInvoiceObj.GetAt(0).ARAccountRef.ListID.GetValue() : null;
            }
            return null;
        }
        #endregion

        #region Payment
        /// <summary>
        /// Records a payment for the whole TotalAmount applied to one invoice, and stores the new
        /// payment TxnID in payment.Id.
        /// </summary>
        public QBPayment AddPayment(QBPayment payment)
        {
            QBFacade.Logger.Info("Add Payment.");

            // The invoice must exist and have a receivable account; otherwise a QBException is
            // thrown before any payment request is built.
            string account = InvoiceAccount(payment.QuickBooksInvoiceId);

            if (account == null)
            {
                throw new QBException();
            }

            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            BuildPaymentAddRq(requestMsgSet, payment);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);

            if (responseMsgSet.ResponseList == null)
            {
                return payment;
            }
            var qbResponse = responseMsgSet.ResponseList.GetAt(0);
            if (qbResponse.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(qbResponse.StatusMessage);
                throw new QBException(qbResponse);
            }

            // payment.Id is set only from a receive-payment-add response; otherwise the payment is
            // returned unchanged.
            if (qbResponse.Detail != null
                && qbResponse.Type.GetValue() == (short)ENResponseType.rtReceivePaymentAddRs)
            {
                var qbPaymentObj = (IReceivePaymentRet)qbResponse.Detail;
                payment.Id = qbPaymentObj.TxnID.GetValue();
            }

            return payment;
        }

        /// <summary>
        /// Works in two requests: first it creates a credit memo for TotalAmount on the job, then
        /// it records a receive-payment that applies that memo as a credit to the invoice.
        /// payment.Id ends up holding the credit memo's TxnID.
        /// </summary>
        public QBPayment AddCreditMemo(QBPayment payment, string itemRef)
        {
            QBFacade.Logger.Info("Add CreditMemo.");

            string account = InvoiceAccount(payment.QuickBooksInvoiceId);

            if (account == null)
            {
                throw new QBException();
            }

            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            // Carries the credit memo TxnID from the first request into the SetCredit of the
            // second.
            string creditTxnID = null;

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            ICreditMemoAdd creditmemo = requestMsgSet.AppendCreditMemoAddRq();

            //Set field value for CustomerRef ListID
            creditmemo.CustomerRef.ListID.SetValue(payment.JobId);

            //Set field value for ARAccountRef ListID
            creditmemo.ARAccountRef.ListID.SetValue(account);

            //Set field value for Desc
            IORCreditMemoLineAdd CreditLineItem = creditmemo.ORCreditMemoLineAddList.Append();
            // The memo has one line whose amount is the full payment total, whose description is
            // the payment form and whose item is itemRef.
            CreditLineItem.CreditMemoLineAdd.Amount.SetValue((double)payment.TotalAmount);
            CreditLineItem.CreditMemoLineAdd.Desc.SetValue(payment.PaymentForm);
            CreditLineItem.CreditMemoLineAdd.ItemRef.ListID.SetValue(itemRef);

            //Do the request and get the response message set object
            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            IResponse memoResponse = responseMsgSet.ResponseList.GetAt(0);
            if (memoResponse.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(memoResponse.StatusMessage);
                throw new QBException(memoResponse);
            }

            // A response without detail is treated as failure, so the second request is never sent
            // without a memo to apply.
            if (memoResponse.Detail != null)
            {
                if (memoResponse.Type.GetValue() == (short)ENResponseType.rtCreditMemoAddRs)
                {
                    ICreditMemoRet memeRet = (ICreditMemoRet)memoResponse.Detail;
                    payment.Id = creditTxnID = memeRet.TxnID.GetValue();

                }
            }
            else
            {
                Logger.Warn(memoResponse.StatusMessage);
                throw new QBException(memoResponse);
            }
            // The second request is sent only after the memo exists; if it fails, the memo already
            // created stays in QuickBooks.
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest paymentRequestMsgSet = GetMessageSetRequest();

            IReceivePaymentAdd receiptPaymentAdd = paymentRequestMsgSet.AppendReceivePaymentAddRq();
            receiptPaymentAdd.CustomerRef.ListID.SetValue(payment.JobId);
            IAppliedToTxnAdd appliedAdd = receiptPaymentAdd.ORApplyPayment.AppliedToTxnAddList.Append();
            appliedAdd.TxnID.SetValue(payment.QuickBooksInvoiceId);

            // The full TotalAmount of the memo is applied to the invoice through its TxnID.
            ISetCredit credit = appliedAdd.SetCreditList.Append();
            credit.AppliedAmount.SetValue((double)payment.TotalAmount);
            credit.CreditTxnID.SetValue(creditTxnID);
            IMsgSetResponse paymentResponseMsgSet = sessionManager.DoRequests(paymentRequestMsgSet);
            if (paymentResponseMsgSet.ResponseList == null)
            {
                return payment;
            }
            var responseReceipt = paymentResponseMsgSet.ResponseList.GetAt(0);
            if (responseReceipt.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(responseReceipt.StatusMessage);
                throw new QBException(responseReceipt);
            }
            return payment;
        }

        /// <summary>
        /// Deletes the credit memo whose TxnID is in payment.Id; a non-OK first response is logged
        /// and thrown as QBException.
        /// </summary>
        public void DeleteCreditMemo(QBPayment payment)
        {
            QBFacade.Logger.Info("Delete CreditMemo.");

            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            ITxnDel memoDel = requestMsgSet.AppendTxnDelRq();
            // payment.Id must hold a credit memo TxnID, as set by AddCreditMemo, for the delete
            // type to match.
            memoDel.TxnID.SetValue(payment.Id);
            memoDel.TxnDelType.SetValue(ENTxnDelType.tdtCreditMemo);
            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            IResponse response = responseMsgSet.ResponseList.GetAt(0);
            if (response.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(response.StatusMessage);
                throw new QBException(response);
            }
        }
        /// <summary>
        /// Deletes the receive-payment transaction whose TxnID is in payment.Id, as set by
        /// AddPayment; a non-OK first response is logged and thrown.
        /// </summary>
        public void DeletePayment(QBPayment payment)
        {
            QBFacade.Logger.Info("Delete Payment.");

            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            ITxnDel payDel = requestMsgSet.AppendTxnDelRq();
            payDel.TxnID.SetValue(payment.Id);
            payDel.TxnDelType.SetValue(ENTxnDelType.tdtReceivePayment);
            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            IResponse response = responseMsgSet.ResponseList.GetAt(0);
            if (response.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(response.StatusMessage);
                throw new QBException(response);
            }
        }
        #endregion

        #region Accounts / Item Types
        /// <summary>
        /// Maps an account type name to the QBFC enum by exact, case-sensitive key match.
        /// </summary>
        private ENAccountType AccountTypeFromString(string accountTypeName)
        {
            var PaymentAccountTypes = new Dictionary<string, ENAccountType>
            {
                {"AccountsPayable", ENAccountType.atAccountsPayable},
                {"AccountsReceivable", ENAccountType.atAccountsReceivable},
                {"Bank", ENAccountType.atBank},
                {"CostOfGoodsSold", ENAccountType.atCostOfGoodsSold},
                {"CreditCard", ENAccountType.atCreditCard},
                {"Equity", ENAccountType.atEquity},
                {"Expense", ENAccountType.atExpense},
                {"FixedAsset", ENAccountType.atFixedAsset},
                {"Income", ENAccountType.atIncome},
                {"LongTermLiability", ENAccountType.atLongTermLiability},
                {"NonPosting", ENAccountType.atNonPosting},
                {"OtherAsset", ENAccountType.atOtherAsset},
                {"OtherCurrentAsset", ENAccountType.atOtherCurrentAsset},
                {"OtherCurrentLiability", ENAccountType.atOtherCurrentLiability},
                {"OtherExpense", ENAccountType.atOtherExpense},
                {"OtherIncome", ENAccountType.atOtherIncome}
            };

            // An unknown or differently cased name finds no key, so FirstOrDefault returns a
            // default pair and the enum's default value is used.
            return PaymentAccountTypes.FirstOrDefault(acctype => acctype.Key.Equals(accountTypeName)).Value;
        }

        /// <summary>
        /// Queries accounts of the given type and reports the ListID of a match through accountId,
        /// which stays null when false is returned.
        /// </summary>
        public bool AccountExists(AccountType account, out string accountId)
        {
            accountId = null;
            try
            {
                QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

                IMsgSetRequest requestMsgSet = GetMessageSetRequest();

                ENAccountType accountType = AccountTypeFromString(account.AccountTypeName);

                IAccountQuery accountQuery = requestMsgSet.AppendAccountQueryRq();
                // Filtering by account type means the loop below only sees accounts of that type.
                accountQuery.ORAccountListQuery.AccountListFilter.AccountTypeList.Add(accountType);

                IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
                if (responseMsgSet.ResponseList == null)
                {
                    return false;
                }

                IResponse response = responseMsgSet.ResponseList.GetAt(0);
                if (response.Detail != null && response.Type.GetValue() == (short)ENResponseType.rtAccountQueryRs)
                {
                    var accountRetList = (IAccountRetList)response.Detail;
                    for (var i = 0; i < accountRetList.Count; i++)
                    {
                        var ret = accountRetList.GetAt(i);
                        // With AccountTypeMatch set, the first account of the type is accepted
                        // without comparing names; otherwise FullName must equal account.Name
                        // exactly.
                        if (account.AccountTypeMatch)
                        {
                            accountId = ret.ListID.GetValue();
                            return true;
                        }
                        var fullName = ret.FullName.GetValue();

                        if (fullName.Equals(account.Name))
                        {
                            accountId = ret.ListID.GetValue();
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (QBConnectionException ex)
            {
                Logger.Error(ex);
                throw ex;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates an account with the given name and type and returns its new ListID; a non-OK
        /// first response is logged and thrown as QBException.
        /// </summary>
        public string CreateAccount(AccountType account)
        {
            QBFacade.Logger.Info("Delete Account.");

            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            var addAccountRq = requestMsgSet.AppendAccountAddRq();
            addAccountRq.Name.SetValue(account.Name);
            // The type is sent as its string name, so AccountTypeName must be a value QuickBooks
            // accepts.
            addAccountRq.AccountType.SetAsString(account.AccountTypeName);

            IMsgSetResponse responseMsg = sessionManager.DoRequests(requestMsgSet);
            IResponse response = responseMsg.ResponseList.GetAt(0);
            if (response.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(response.StatusMessage);
                throw new QBException(response);
            }
            // Detail is cast to a single account row, not a list, because an add response returns
            // the created record.
            var retList = (IAccountRet)response.Detail;
            return retList.ListID.GetValue();

        }

        /// <summary>
        /// Asks QuickBooks for payment methods whose name starts with paymentType and returns true
        /// only for an exact name match ignoring case.
        /// </summary>
        public bool PaymentTypeExists(string paymentType)
        {
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            IPaymentMethodQuery paymentQuery = requestMsgSet.AppendPaymentMethodQueryRq();
            paymentQuery.ORPaymentMethodListQuery.PaymentMethodListFilter.ORNameFilter.NameFilter.Name.SetValue(paymentType);
            // The query matches by prefix, so each returned name is compared in full below.
            paymentQuery.ORPaymentMethodListQuery.PaymentMethodListFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcStartsWith);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            if (responseMsgSet.ResponseList == null)
            {
                return false;
            }
            IResponse response = responseMsgSet.ResponseList.GetAt(0);

            // The status code is not checked. Only query detail with a row whose name matches
            // counts as existing.
            if (response.Detail != null
                && response.Type.GetValue() == (short)ENResponseType.rtPaymentMethodQueryRs)
            {
                var paymentMethodRetList = (IPaymentMethodRetList)response.Detail;
                for (var i = 0; i < paymentMethodRetList.Count; i++)
                {
                    if (string.Equals(paymentMethodRetList.GetAt(i).Name.SafeGetValue(), paymentType, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a payment method with only a name set; a non-OK first response is logged and
        /// thrown as QBException.
        /// </summary>
        public void CreatePaymentType(string paymentType)
        {
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Data);

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            IPaymentMethodAdd paymentAdd = requestMsgSet.AppendPaymentMethodAddRq();
            paymentAdd.Name.SetValue(paymentType);

            IMsgSetResponse responseMsg = sessionManager.DoRequests(requestMsgSet);
            IResponse response = responseMsg.ResponseList.GetAt(0);
            if (response.StatusCode != (int)StatusCode.StatusOK)
            {
                Logger.Warn(response.StatusMessage);
                throw new QBException(response);
            }
        }

        /// <summary>
        /// Looks for a service item whose full name equals itemType.Name ignoring case and, on a
        /// match, returns its ListID through itemId.
        /// </summary>
        public bool LineItemExists(ADCItemType itemType, out string itemId)
        {
            QBErrorRecovery.CheckErrorRecovery(Logger, sessionManager, RequestType.Query);

            itemId = null;
            // Create the message set request object to hold our request
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            IItemServiceQuery itemQuery = requestMsgSet.AppendItemServiceQueryRq();
            itemQuery.ORListQueryWithOwnerIDAndClass.ListWithClassFilter.ORNameFilter.NameFilter.Name.SetValue(itemType.Name);
            // The query matches by prefix, so each returned item's name is compared in full below.
            itemQuery.ORListQueryWithOwnerIDAndClass.ListWithClassFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcStartsWith);

            IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);
            IResponse response = responseMsgSet.ResponseList.GetAt(0);
            // Rows are read only when the status is OK, so any other status reports the item as
            // missing.
            if (response.StatusCode == (int)StatusCode.StatusOK)
            {
                var itemRetList = (IItemServiceRetList)response.Detail;
                for (var i = 0; i < itemRetList.Count; i++)
                {
                    var itemret = itemRetList.GetAt(i);
                    if (string.Equals(itemret.FullName.SafeGetValue(), itemType.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        itemId = itemret.ListID.GetValue();
                        return true;
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Creates a service item named and described by itemType.Name and returns its ListID, or
        /// null on a non-OK status.
        /// </summary>
        public string CreateLineItem(ADCItemType itemType)
        {
            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            IItemServiceAdd itemServiceAddRq = requestMsgSet.AppendItemServiceAddRq();
            itemServiceAddRq.Name.SetValue(itemType.Name);
            itemServiceAddRq.ORSalesPurchase.SalesOrPurchase.Desc.SetValue(itemType.Name);
            // A price of 1.0 and the account named "Services" are fixed for every item created
            // here; invoice lines set their own amounts.
            itemServiceAddRq.ORSalesPurchase.SalesOrPurchase.ORPrice.Price.SetValue(1.0);
            itemServiceAddRq.ORSalesPurchase.SalesOrPurchase.AccountRef.FullName.SetValue("Services");

            IMsgSetResponse responseMsg = sessionManager.DoRequests(requestMsgSet);
            IResponse response = responseMsg.ResponseList.GetAt(0);
            if (response.StatusCode == (int)StatusCode.StatusOK)
            {
                var itemret = (IItemServiceRet)response.Detail;
                return itemret.ListID.GetValue();
            }
            return null;
        }

        #endregion

        #region Request Builders
        /// <summary>
        /// Overwrites the job's QuickBooks id, client id, name and status with values from the
        /// returned row and returns the same object.
        /// </summary>
        private QBJob UpdateJobfromQuickbooksObj(ICustomerRet qbJobObj, QBJob jobContainer)
        {
            jobContainer.QuickBooksId = qbJobObj.ListID.SafeGetValue();
            // Reads ParentRef without a null check; job rows are expected to have a parent.
            jobContainer.QuickBooksClientId = qbJobObj.ParentRef.ListID.SafeGetValue();
            jobContainer.Name = qbJobObj.Name.SafeGetValue();
            jobContainer.Status = qbJobObj.JobStatus.SafeGetValue();
            return jobContainer;
        }

        /// <summary>
        /// Copies only the TxnID back to the invoice; a null row leaves the invoice unchanged.
        /// </summary>
        private void UpdateInvoiceFromQBObj(IInvoiceRet InvoiceRet, QBInvoice invoice)
        {
            if (InvoiceRet == null)
            {
                return;
            }
            invoice.QuickBooksInvoiceId = InvoiceRet.TxnID.GetValue();
        }

        /// <summary>
        /// Appends a customer-add request filled from the customer model, with the bill address
        /// taken from ShippingAddress.
        /// </summary>
        private void BuildCustomerAddRq(IMsgSetRequest requestMsgSet, QBCustomer customer, bool bUpdateDisplayName)
        {
            var customerAddRq = requestMsgSet.AppendCustomerAddRq();

            //Set Name
            if (string.IsNullOrEmpty(customer.Name) || bUpdateDisplayName || customer.Name.Length > 41)
            {
                // Example: a 50-character name exceeds 41 and is regenerated, as is an empty name
                // or any name when bUpdateDisplayName is true; the generated value is also written
                // back to customer.Name.
                customer.Name = CreateCustomerName(customer);
            }
            customerAddRq.Name.SafeSetValue("Name",customer.Name);
            customerAddRq.CompanyName.SafeSetValue("CompanyName", customer.CompanyName);
            customerAddRq.FirstName.SafeSetValue("FirstName", customer.FirstName);
            customerAddRq.MiddleName.SafeSetValue("MiddleName", customer.MiddleName);
            customerAddRq.LastName.SafeSetValue("LastName", customer.LastName);
            customerAddRq.Salutation.SafeSetValue("Salutation", customer.Prefix);

            // Build Add Request for specific type of message request object
            BuildAddressRq(customerAddRq.BillAddress, customer.ShippingAddress);
            // Phone and Email use plain SetValue, unlike the name fields above, which go through
            // SafeSetValue.
            customerAddRq.Phone.SetValue(customer.Phone);
            customerAddRq.Email.SetValue(customer.Email);
        }

        /// <summary>
        /// Uses the company name as the display name when there is one; otherwise it builds the
        /// name from the person's parts according to _nameFormat.
        /// </summary>
        public string CreateCustomerName(QBCustomer customer)
        {
            if (string.IsNullOrEmpty(customer.CompanyName))
            {
                // FirstLast and LastFirst have their own builders; PrefixFirstMiddleLastSuffix and
                // any unlisted value fall through to NameFull.
                switch (_nameFormat)
                {
                    case CustomerNameDisplayFormat.FirstLast:
                        return NameFirstLast(customer);
                    case CustomerNameDisplayFormat.LastFirst:
                        return NameLastFirst(customer);
                    // Full
                    case CustomerNameDisplayFormat.PrefixFirstMiddleLastSuffix:
                    default:
                        return NameFull(customer);
                }
            }
            else
            {
                // A company name is returned as is, with no length check.
                return customer.CompanyName;
            }
        }

        /// <summary>
        /// Joins first, middle, last and suffix with single spaces, skipping empty parts and parts
        /// that would push the name past the 41-character checks.
        /// </summary>
        private string NameFull(QBCustomer customer)
        {
            var name = new StringBuilder();
            if (!string.IsNullOrEmpty(customer.FirstName))
            {
                name.Append(customer.FirstName);
            }
            // Example: "Ann" plus middle name "Marie" gives 3 + 5 + 1 = 9, which is within 41, so
            // the name becomes "Ann Marie".
            if (!string.IsNullOrEmpty(customer.MiddleName) && (name.Length + customer.MiddleName.Length + 1 <= 41))
            {
                name.Append(" ").Append(customer.MiddleName);
            }
            if (!string.IsNullOrEmpty(customer.LastName) && (name.Length + 1 <= 41))
            {
                name.Append(" ").Append(customer.LastName);
            }
            // The suffix is added only if it fits, counting its length and the separating space.
            if (!string.IsNullOrEmpty(customer.Suffix) && (name.Length + customer.Suffix.Length + 1 <= 41))
            {
                name.Append(" ").Append(customer.Suffix);
            }
            return name.ToString();
        }

        /// <summary>
        /// Example: last name "Smith" and first name "John" give 5 + 4 + 2 = 11, within 41, so the
        /// result is "Smith, John"; a first name that would not fit is dropped.
        /// </summary>
        private string NameLastFirst(QBCustomer customer)
        {
            var name = new StringBuilder();
            if (!string.IsNullOrEmpty(customer.LastName))
            {
                name.Append(customer.LastName);
            }
            if (!string.IsNullOrEmpty(customer.FirstName) && (name.Length + customer.FirstName.Length + 2 <= 41))
            {
                name.Append(", ").Append(customer.FirstName);
            }
            return name.ToString();
        }

        /// <summary>
        /// Example: "John" and "Smith" give 4 + 5 + 1 = 10, so the result is "John Smith"; a last
        /// name that would pass 41 characters is left out.
        /// </summary>
        private string NameFirstLast(QBCustomer customer)
        {
            var name = new StringBuilder();
            if (!string.IsNullOrEmpty(customer.FirstName))
            {
                name.Append(customer.FirstName);
            }
            if (!string.IsNullOrEmpty(customer.LastName) && (name.Length + customer.LastName.Length + 1 <= 41))
            {

                name.Append(" ").Append(customer.LastName);
            }
            return name.ToString();
        }

	    /// <summary>
	    /// Appends a customer-modify request for the saved record that matches the customer model.
	    /// </summary>
	    private void BuildCustomerModifyRq(IMsgSetRequest requestMsgSet, QBCustomer customer)
        {
            ICustomerRet savedCustomer;
            // With no QuickBooks id, the record is located by its full display name instead, which
            // needs customer.Name to match exactly.
            if (string.IsNullOrEmpty(customer.QuickBookId))
            {
                savedCustomer = GetCustomersByDisplayName(customer.Name);
            }
            else
            {
                savedCustomer = GetQuickbooksCustomer(customer.QuickBookId);
            }

            // Nothing is appended when the record is missing; ObjectNotFound is thrown with the
            // message also logged.
            if (savedCustomer == null)
            {
                // Supplied customer ID does not appear in QuickBooks. This might be because the customer was manually deleted
                string errorMessage = String.Format("Cannot modify customer '{0}' for Firm Central client ID {1}, as it cannot be found in QuickBooks", customer.Name, customer.Id);
                QBFacade.Logger.Error(errorMessage);
                throw new ObjectNotFound() {ConflictErrorMessage = errorMessage};
            }

            var customerModRq = requestMsgSet.AppendCustomerModRq();
            // ListID and EditSequence come from the record just read; QuickBooks uses EditSequence
            // to reject modifications based on an out-of-date copy.
            customerModRq.ListID.SetValue(savedCustomer.ListID.SafeGetValue());
            customerModRq.EditSequence.SetValue(savedCustomer.EditSequence.SafeGetValue());

            //Set Name
            if (!string.IsNullOrEmpty(customer.Name))
            {
                customerModRq.Name.SafeSetValue("Name",customer.Name);
            }
            customerModRq.CompanyName.SafeSetValue("CompanyName",customer.CompanyName);
            customerModRq.FirstName.SafeSetValue("FirstName",customer.FirstName);
            customerModRq.MiddleName.SafeSetValue("MiddleName",customer.MiddleName);
            customerModRq.LastName.SafeSetValue("LastName",customer.LastName);
            customerModRq.Salutation.SafeSetValue("Salutation",customer.Prefix);
            // This allows for phone and email to be empty in QB
            if (customer.Phone != null)
            {
                customerModRq.Phone.SetValue(customer.Phone);
            }
            else
            {
                customerModRq.Phone.SetValue("");
            }
            if (customer.Email != null)
            {
                customerModRq.Email.SetValue(customer.Email);
            }
            else
            {
                customerModRq.Email.SetValue("");
            }

            // Build Add Request for specific type of message request object
            ModifyAddressRq(customerModRq.BillAddress, customer.ShippingAddress);
        }

        // Modify method for client; unlike a save method, the modify method will only overwrite populated values.
        private void ModifyAddressRq(IAddress AddressRq, QBAddress address)
        {
            // A null address clears every bill-address field in QuickBooks, unlike BuildAddressRq,
            // which leaves them unset.
            if (address == null)
            {
                AddressRq.Addr1.SetValue("");
                AddressRq.Addr2.SetValue("");
                AddressRq.Addr3.SetValue("");
                AddressRq.City.SetValue("");
                AddressRq.State.SetValue("");
                AddressRq.PostalCode.SetValue("");
                AddressRq.Country.SetValue("");
                return;
            }
            if (address.AddressLine1 != null)
            {
                AddressRq.Addr1.SetValue(address.AddressLine1);
            }
            if (address.AddressLine2 != null)
            {
                AddressRq.Addr2.SetValue(address.AddressLine2);
            }

            if (address.AddressLine3 != null)
            {
                AddressRq.Addr3.SetValue(address.AddressLine3);
            }
            if (address.City != null)
            {
                AddressRq.City.SetValue(address.City);
            }
            if (address.StateCode != null)
            {
                AddressRq.State.SetValue(address.StateCode);
            }
            if (address.Zip != null)
            {
                AddressRq.PostalCode.SetValue(address.Zip);
            }
            if (address.CountryCode != null)
            {
                AddressRq.Country.SetValue(address.CountryCode);
            }
        }
        /// <summary>
        /// Fills the bill address of an add request, naming each field for SafeSetValue.
        /// </summary>
        private void BuildAddressRq(IAddress AddressRq, QBAddress address)
        {
            // A null address leaves the address block unset, so the new customer has no bill
            // address.
            if (address == null)
            {
                return;
            }
            AddressRq.Addr1.SafeSetValue("Addr1", address.AddressLine1);
            AddressRq.Addr2.SafeSetValue("Addr2", address.AddressLine2);
            AddressRq.Addr3.SafeSetValue("Addr3", address.AddressLine3);
            AddressRq.City.SafeSetValue("City", address.City);
            AddressRq.State.SafeSetValue("State", address.StateCode);
            AddressRq.PostalCode.SafeSetValue("PostalCode", address.Zip);
            AddressRq.Country.SafeSetValue("Country", address.CountryCode);
        }

        /// <summary>
        /// A job is added as a customer record whose ParentRef is the client's ListID and whose
        /// Name is the job name.
        /// </summary>
        private void BuildJobAddRq(IMsgSetRequest requestMsgSet, QBJob job)
        {
            var jobAddRq = requestMsgSet.AppendCustomerAddRq();

            jobAddRq.ParentRef.ListID.SetValue(job.QuickBooksClientId);
            jobAddRq.Name.SetValue(job.Name);
        }

        /// <summary>
        /// Appends a customer-modify request for the saved job, found by its QuickBooks id or,
        /// without one, by client and job name.
        /// </summary>
        private void BuildJobModifyRq(IMsgSetRequest requestMsgSet, QBJob job, bool updateName)
        {
            ICustomerRet savedJob;
            if (string.IsNullOrEmpty(job.QuickBooksId))
            {
                savedJob = GetQuickbooksJob(job.QuickBooksClientId, job.Name);
            }
            else
            {
                savedJob = GetQuickbooksCustomer(job.QuickBooksId);
            }

            if (savedJob == null)
            {
                // Supplied job ID does not appear in QuickBooks. This might be because the customer was manually deleted
                string errorMessage = String.Format("Cannot modify job '{0}' for Firm Central client ID {1}, as it cannot be found in QuickBooks", job.Name, job.ClientContactId);
                QBFacade.Logger.Error(errorMessage);
                throw new ObjectNotFound() { ConflictErrorMessage = errorMessage };
            }

            var jobModRq = requestMsgSet.AppendCustomerModRq();
            jobModRq.ListID.SetValue(savedJob.ListID.SafeGetValue());
            jobModRq.EditSequence.SetValue(savedJob.EditSequence.SafeGetValue());
            // The parent reference is always resent, so the job is kept under
            // job.QuickBooksClientId.
            jobModRq.ParentRef.ListID.SetValue(job.QuickBooksClientId);
            if (updateName)
            {
                jobModRq.Name.SetValue(job.Name);
            }
        }

        /// <summary>
        /// Creates one service item per invoice line in a separate message set, sends that set, and
        /// then appends to finalmsgset an invoice-add whose lines reference those items.
        /// </summary>
        private void BuildInvoiceAddRq(IMsgSetRequest finalmsgset, QBInvoice invoice)
        {

            IMsgSetRequest requestMsgSet = GetMessageSetRequest();

            // Aggregate collects the line items while appending one item-service add per line,
            // then its result selector sends the whole set in one DoRequests call.
            IEnumerable<KeyValuePair<QBLineItem, IItemServiceRet>> zippedServiceItems = invoice.LineItems.Aggregate(new List<QBLineItem>(), (list, item) =>
            {
                IItemServiceAdd itemServiceAddRq = requestMsgSet.AppendItemServiceAddRq();
                itemServiceAddRq.Name.SetValue(item.Description);
                itemServiceAddRq.ORSalesPurchase.SalesOrPurchase.Desc.SetValue(item.Description);
                itemServiceAddRq.ORSalesPurchase.SalesOrPurchase.ORPrice.Price.SetValue(item.Amount);
                itemServiceAddRq.ORSalesPurchase.SalesOrPurchase.AccountRef.FullName.SetValue("Sales - Support and Maintenance");
                list.Add(item);
                return list;
            }, list =>
            {
                // Runs once, after all item requests are appended, so every item is created in a
                // single round trip.
                IMsgSetResponse responseMsgSet = sessionManager.DoRequests(requestMsgSet);

                // Pairs each line item with the response at the same index, so the order of the
                // responses must match the order of the requests; Select is lazy, so the pairing
                // runs only when the loop below enumerates it.
                return list.Select((item, i) =>
                {
                    var itemServiceRet = (IItemServiceRet)responseMsgSet.ResponseList.GetAt(i);
                    return new KeyValuePair<QBLineItem, IItemServiceRet>(item, itemServiceRet);
                });

            });

            // The invoice request goes into the caller's set and is not sent here.
            IInvoiceAdd invoiceAddRq = finalmsgset.AppendInvoiceAddRq();
            invoiceAddRq.CustomerRef.ListID.SetValue(invoice.JobId);

            foreach (KeyValuePair<QBLineItem, IItemServiceRet> itemKeyValuePair in zippedServiceItems)
            {
                IORInvoiceLineAdd lineItemToAdd = invoiceAddRq.ORInvoiceLineAddList.Append();
                lineItemToAdd.InvoiceLineAdd.ItemRef.ListID.SetValue(itemKeyValuePair.Value.ListID.GetValue());
                lineItemToAdd.InvoiceLineAdd.Desc.SetValue(itemKeyValuePair.Key.Description);
                lineItemToAdd.InvoiceLineAdd.Amount.SetValue(itemKeyValuePair.Key.Amount);
            }
        }

        /// <summary>
        /// Builds a receive-payment request for TotalAmount from the job, using the payment form as
        /// the payment method name and applying the full amount to the one invoice.
        /// </summary>
        private void BuildPaymentAddRq(IMsgSetRequest requestMsgSet, QBPayment payment)
        {
            IReceivePaymentAdd receiptPaymentAdd = requestMsgSet.AppendReceivePaymentAddRq();
            receiptPaymentAdd.TotalAmount.SetValue((double)payment.TotalAmount);
            receiptPaymentAdd.PaymentMethodRef.FullName.SetValue(payment.PaymentForm);
            receiptPaymentAdd.CustomerRef.ListID.SetValue(payment.JobId);
            receiptPaymentAdd.TxnDate.SetValue(payment.PaymentDate);
            IAppliedToTxnAdd appliedAdd = receiptPaymentAdd.ORApplyPayment.AppliedToTxnAddList.Append();
            appliedAdd.TxnID.SetValue(payment.QuickBooksInvoiceId);
            // Total and applied amount are equal, so none of the payment is left unapplied.
            appliedAdd.PaymentAmount.SetValue((double)payment.TotalAmount);
        }

        private void BuildPaymentMethodAddRq(IMsgSetRequest requestMsgSet)
        {
            IPaymentMethodAdd paymentMethodAdd = requestMsgSet.AppendPaymentMethodAddRq();
            paymentMethodAdd.Name.SetValue("ab");
            paymentMethodAdd.IsActive.SetValue(true);
            paymentMethodAdd.PaymentMethodType.SetValue(ENPaymentMethodType.pmtAmericanExpress);
            paymentMethodAdd.IncludeRetElementList.Add("ab");
        }
        #endregion

        /// <summary>
        /// Creates a fresh message set for the configured country and qbXML major version, with
        /// minor version 0; each operation gets a new set so it never carries earlier requests.
        /// </summary>
        private IMsgSetRequest GetMessageSetRequest()
        {
            return this.sessionManager.CreateMsgSetRequest(QBAppProperties.Country, QBAppProperties.qbXmlSpecVer, 0);
        }
    }
}
