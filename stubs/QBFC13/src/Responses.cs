// Stand-in for the QuickBooks SDK (QBFC13), which can't be had: the response objects DoRequests hands
// back. Ret objects are built from the company's records; a field the company does not hold is null.
using System.Collections.Generic;
using System.Linq;

namespace QBFC13Lib
{
    internal sealed class ResponseType : IResponseType
    {
        private readonly short _value;

        public ResponseType(ENResponseType value)
        {
            _value = (short)value;
        }

        public short GetValue()
        {
            return _value;
        }
    }

    internal sealed class Response : IResponse
    {
        public Response(ENResponseType type, int statusCode, string severity, string message, IQBBase detail)
        {
            Type = new ResponseType(type);
            StatusCode = statusCode;
            StatusSeverity = severity;
            StatusMessage = message;
            Detail = detail;
        }

        public int StatusCode { get; private set; }
        public string StatusSeverity { get; private set; }
        public string StatusMessage { get; private set; }
        public IQBBase Detail { get; private set; }
        public IResponseType Type { get; private set; }
    }

    internal sealed class ResponseList : IResponseList
    {
        private readonly List<IResponse> _items;

        public ResponseList(IEnumerable<IResponse> items)
        {
            _items = items.ToList();
        }

        public int Count { get { return _items.Count; } }

        public IResponse GetAt(int index)
        {
            return _items[index];
        }
    }

    internal sealed class MsgSetResponse : IMsgSetResponse, IAttributesRsSet
    {
        public MsgSetResponse(string statusCode, IEnumerable<IResponse> responses)
        {
            MessageSetStatusCode = statusCode;
            ResponseList = new ResponseList(responses);
        }

        public IAttributesRsSet Attributes { get { return this; } }
        public IResponseList ResponseList { get; private set; }
        public string MessageSetStatusCode { get; private set; }
    }

    internal sealed class HostRet : IHostRet
    {
        public IQBStringType ProductName { get; set; }
        public IQBStringType MajorVersion { get; set; }
        public IQBStringType MinorVersion { get; set; }
        public IBSTRList SupportedQBXMLVersionList { get; set; }
        public IQBBoolType IsAutomaticLogin { get; set; }
    }

    internal sealed class CustomerRet : ICustomerRet
    {
        public CustomerRet(QuickBooksStandIn.NameRecord customer, QuickBooksStandIn.CompanyFile company)
        {
            ListID = QBId.Of(customer.ListID);
            EditSequence = QBString.Of(customer.EditSequence);
            Name = QBString.Of(customer.Name);
            var parent = company.FindName(customer.ParentListID);
            ParentRef = parent == null ? null : new BaseRef(parent.ListID, company.FullName(parent));
            CompanyName = QBString.Of(customer.CompanyName);
            Salutation = QBString.Of(customer.Salutation);
            FirstName = QBString.Of(customer.FirstName);
            MiddleName = QBString.Of(customer.MiddleName);
            LastName = QBString.Of(customer.LastName);
            Suffix = QBString.Of(customer.Suffix);
            if (new[] { customer.Addr1, customer.Addr2, customer.Addr3, customer.City, customer.State, customer.PostalCode, customer.Country }.Any(v => v != null))
            {
                BillAddress = new Address(customer.Addr1, customer.Addr2, customer.Addr3, customer.City, customer.State, customer.PostalCode, customer.Country);
            }
            Phone = QBString.Of(customer.Phone);
            Email = QBString.Of(customer.Email);
            JobStatus = customer.JobStatus.HasValue ? new QBJobStatusField(customer.JobStatus.Value) : null;
        }

        public IQBIDType ListID { get; private set; }
        public IQBStringType EditSequence { get; private set; }
        public IQBStringType Name { get; private set; }
        public IQBBaseRef ParentRef { get; private set; }
        public IQBStringType CompanyName { get; private set; }
        public IQBStringType Salutation { get; private set; }
        public IQBStringType FirstName { get; private set; }
        public IQBStringType MiddleName { get; private set; }
        public IQBStringType LastName { get; private set; }
        public IQBStringType Suffix { get; private set; }
        public IAddress BillAddress { get; private set; }
        public IQBStringType Phone { get; private set; }
        public IQBStringType Email { get; private set; }
        public IQBENJobStatusType JobStatus { get; private set; }
    }

    internal sealed class CustomerRetList : ICustomerRetList
    {
        private readonly List<ICustomerRet> _items;

        public CustomerRetList(IEnumerable<ICustomerRet> items)
        {
            _items = items.ToList();
        }

        public ICustomerRet GetAt(int index) { return _items[index]; }
        public int Count { get { return _items.Count; } }
    }

    internal sealed class LinkedTxn : ILinkedTxn
    {
        public IQBIDType TxnID { get; set; }
        public IQBAmountType Amount { get; set; }
    }

    internal sealed class LinkedTxnList : ILinkedTxnList
    {
        private readonly List<ILinkedTxn> _items;

        public LinkedTxnList(IEnumerable<ILinkedTxn> items)
        {
            _items = items.ToList();
        }

        public ILinkedTxn GetAt(int index) { return _items[index]; }
        public int Count { get { return _items.Count; } }
    }

    internal sealed class InvoiceRet : IInvoiceRet
    {
        public IQBIDType TxnID { get; set; }
        public IQBBaseRef ARAccountRef { get; set; }
        public IQBAmountType BalanceRemaining { get; set; }
        public ILinkedTxnList LinkedTxnList { get; set; }
    }

    internal sealed class InvoiceRetList : IInvoiceRetList
    {
        private readonly List<IInvoiceRet> _items;

        public InvoiceRetList(IEnumerable<IInvoiceRet> items)
        {
            _items = items.ToList();
        }

        public IInvoiceRet GetAt(int index) { return _items[index]; }
        public int Count { get { return _items.Count; } }
    }

    /// <summary>The TxnID of an added payment or credit memo.</summary>
    internal sealed class TxnRet : IReceivePaymentRet, ICreditMemoRet
    {
        public TxnRet(string txnId)
        {
            TxnID = QBId.Of(txnId);
        }

        public IQBIDType TxnID { get; private set; }
    }

    internal sealed class AccountRet : IAccountRet
    {
        public AccountRet(QuickBooksStandIn.ListRecord r)
        {
            ListID = QBId.Of(r.ListID);
            FullName = QBString.Of(r.Name);
        }

        public IQBIDType ListID { get; private set; }
        public IQBStringType FullName { get; private set; }
    }

    internal sealed class AccountRetList : IAccountRetList
    {
        private readonly List<IAccountRet> _items;

        public AccountRetList(IEnumerable<IAccountRet> items)
        {
            _items = items.ToList();
        }

        public IAccountRet GetAt(int index) { return _items[index]; }
        public int Count { get { return _items.Count; } }
    }

    internal sealed class PaymentMethodRet : IPaymentMethodRet
    {
        public PaymentMethodRet(QuickBooksStandIn.ListRecord r)
        {
            Name = QBString.Of(r.Name);
        }

        public IQBStringType Name { get; private set; }
    }

    internal sealed class PaymentMethodRetList : IPaymentMethodRetList
    {
        private readonly List<IPaymentMethodRet> _items;

        public PaymentMethodRetList(IEnumerable<IPaymentMethodRet> items)
        {
            _items = items.ToList();
        }

        public IPaymentMethodRet GetAt(int index) { return _items[index]; }
        public int Count { get { return _items.Count; } }
    }

    internal sealed class ItemServiceRet : IItemServiceRet
    {
        public ItemServiceRet(QuickBooksStandIn.ListRecord r)
        {
            ListID = QBId.Of(r.ListID);
            FullName = QBString.Of(r.Name);
        }

        public IQBIDType ListID { get; private set; }
        public IQBStringType FullName { get; private set; }
    }

    internal sealed class ItemServiceRetList : IItemServiceRetList
    {
        private readonly List<IItemServiceRet> _items;

        public ItemServiceRetList(IEnumerable<IItemServiceRet> items)
        {
            _items = items.ToList();
        }

        public IItemServiceRet GetAt(int index) { return _items[index]; }
        public int Count { get { return _items.Count; } }
    }
}
