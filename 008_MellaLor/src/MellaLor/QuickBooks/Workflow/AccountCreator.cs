/*
 * Ensures the QuickBooks company file has an Accounts Receivable account, a Services income
 * account and a fixed set of payment types, creating any that are missing. Each account's
 * QuickBooks ID, found or newly created, is stored on the account and added to the shared workflow
 * context. The items from the previous stage are then passed on unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QBFC13Lib;
using MellaLor.QuickBooks.Models;
using MellaLor.Utilities;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;

namespace MellaLor.QuickBooks.Workflow
{
    public class AccountCreator<TI> : IWorkflowStage<TI> where TI : class
    {
        private IADCRequestFactory Factory { get; set; }
        private QBSession Session { get; set; }
        private WorkflowContext Context { get; set; }

        public AccountCreator(IADCRequestFactory factory, QBSession session, WorkflowContext workflowContext)
        {
            Factory = factory;
            Session = session;
            Context = workflowContext;
        }
        
        /// <summary>
        /// As an iterator, none of this work runs until the result is enumerated. It also runs when
        /// previousStage is null, and enumerating twice repeats it and adds the accounts to the
        /// context again.
        /// </summary>
        public IEnumerable<Auditable<TI>> Start(IEnumerable<Auditable<TI>> previousStage)
        {
            //add account types
            var accountTypes = new List<AccountType>();
            accountTypes.Add(new AccountType { AccountTypeName = "AccountsReceivable", Classification = "Accounts Receivable", Name = "Accounts Receivable", SubTypeName = "xxx", TypeName = "Accounts Receivable", AccountTypeMatch = true });
            accountTypes.Add(new AccountType { AccountTypeName = "Income", Classification = "Income", Name = "Services", SubTypeName = "xxx", TypeName = "Income", AccountTypeMatch = false });

            foreach (var account in accountTypes)
            {
                //existence check
                string outId;
                bool exists = Session.QbFacade.AccountExists(account, out outId);
                // An existing account's ID comes from the out parameter; otherwise the ID returned
                // by CreateAccount is used.
                account.QBAccountId = exists ? outId : Session.QbFacade.CreateAccount(account);
                Context.AccountTypes.Add(account);
            }
            #region payment types
            //add payment types
            string[] requiredPaymentTypes = new string[]
            {
                "Credit", "WriteOff", "Cash", "CreditCard", "WireTransfer", "Check", "TrustAccount" 
            };

            //check to see if types exists
            foreach (string paymentType in requiredPaymentTypes.Where(requiredType => !Session.QbFacade.PaymentTypeExists(requiredType)))
            {
                // Only types for which PaymentTypeExists returned false get here; the filter
                // queries QuickBooks once per type as the loop advances.
                Session.QbFacade.CreatePaymentType(paymentType);
            }
            #endregion

            // A null previous stage yields an empty sequence, after the setup above has already
            // run.
            if (previousStage == null) yield break;

            foreach (var item in previousStage)
            {
                yield return item;
            }
        }
    }
}
