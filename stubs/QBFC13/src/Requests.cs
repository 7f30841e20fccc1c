// Stand-in for the QuickBooks SDK (QBFC13), which can't be had: the request objects a message set
// holds. Each aggregate creates its children once, so what the caller fills in is what the company
// engine (Company.cs) reads when the set is sent. Text fields carry QuickBooks' length limits.
using System.Collections.Generic;

namespace QBFC13Lib
{
    internal sealed class MsgSetRequest : IMsgSetRequest
    {
        public readonly List<IQBBase> Requests = new List<IQBBase>();

        public MsgSetRequest(string country, short major, short minor)
        {
            Country = country;
            MajorVersion = major;
            MinorVersion = minor;
        }

        public string Country { get; private set; }
        public short MajorVersion { get; private set; }
        public short MinorVersion { get; private set; }

        private T Append<T>(T request) where T : IQBBase
        {
            Requests.Add(request);
            return request;
        }

        public void ClearRequests() { Requests.Clear(); }
        public IReceivePaymentAdd AppendReceivePaymentAddRq() { return Append(new ReceivePaymentAddRq()); }
        public IItemServiceQuery AppendItemServiceQueryRq() { return Append(new ItemServiceQueryRq()); }
        public IInvoiceAdd AppendInvoiceAddRq() { return Append(new InvoiceAddRq()); }
        public IItemServiceAdd AppendItemServiceAddRq() { return Append(new ItemServiceAddRq()); }
        public IAccountQuery AppendAccountQueryRq() { return Append(new AccountQueryRq()); }
        public IInvoiceQuery AppendInvoiceQueryRq() { return Append(new InvoiceQueryRq()); }
        public IPaymentMethodAdd AppendPaymentMethodAddRq() { return Append(new PaymentMethodAddRq()); }
        public ICustomerQuery AppendCustomerQueryRq() { return Append(new CustomerQueryRq()); }
        public IAccountAdd AppendAccountAddRq() { return Append(new AccountAddRq()); }
        public IPaymentMethodQuery AppendPaymentMethodQueryRq() { return Append(new PaymentMethodQueryRq()); }
        public ITxnDel AppendTxnDelRq() { return Append(new TxnDelRq()); }
        public ITxnVoid AppendTxnVoidRq() { return Append(new TxnVoidRq()); }
        public ICreditMemoAdd AppendCreditMemoAddRq() { return Append(new CreditMemoAddRq()); }
        public ICustomerMod AppendCustomerModRq() { return Append(new CustomerModRq()); }
        public ICustomerAdd AppendCustomerAddRq() { return Append(new CustomerAddRq()); }
        public IHostQuery AppendHostQueryRq() { return Append(new HostQueryRq()); }
    }

    internal sealed class HostQueryRq : IHostQuery
    {
    }

    /// <summary>The fields CustomerAdd and CustomerMod share.</summary>
    internal abstract class CustomerFieldsRq
    {
        public readonly QBString NameField = new QBString(41);
        public readonly BaseRef Parent = new BaseRef();
        public readonly QBString Company = new QBString(41);
        public readonly QBString Salutation_ = new QBString(15);
        public readonly QBString First = new QBString(25);
        public readonly QBString Middle = new QBString(5);
        public readonly QBString Last = new QBString(25);
        public readonly Address Bill = new Address();
        public readonly QBString PhoneField = new QBString(21);
        public readonly QBString EmailField = new QBString(1023);

        public IQBStringType Name { get { return NameField; } }
        public IQBBaseRef ParentRef { get { return Parent; } }
        public IQBStringType CompanyName { get { return Company; } }
        public IQBStringType Salutation { get { return Salutation_; } }
        public IQBStringType FirstName { get { return First; } }
        public IQBStringType MiddleName { get { return Middle; } }
        public IQBStringType LastName { get { return Last; } }
        public IAddress BillAddress { get { return Bill; } }
        public IQBStringType Phone { get { return PhoneField; } }
        public IQBStringType Email { get { return EmailField; } }
    }

    internal sealed class CustomerAddRq : CustomerFieldsRq, ICustomerAdd
    {
    }

    internal sealed class CustomerModRq : CustomerFieldsRq, ICustomerMod
    {
        public readonly QBId ListIdField = new QBId();
        public readonly QBString EditSequenceField = new QBString(16);

        public IQBIDType ListID { get { return ListIdField; } }
        public IQBStringType EditSequence { get { return EditSequenceField; } }
    }

    internal sealed class CustomerQueryRq : ICustomerQuery, IORCustomerListQuery
    {
        public readonly BSTRList ListIds = new BSTRList();
        public readonly BSTRList FullNames = new BSTRList();

        public IORCustomerListQuery ORCustomerListQuery { get { return this; } }
        public IBSTRList ListIDList { get { return ListIds; } }
        public IBSTRList FullNameList { get { return FullNames; } }
    }

    internal sealed class InvoiceLineRq : IORInvoiceLineAdd, IInvoiceLineAdd
    {
        public readonly BaseRef Item = new BaseRef();
        public readonly QBString DescField = new QBString(4095);
        public readonly QBAmount AmountField = new QBAmount();

        public IInvoiceLineAdd InvoiceLineAdd { get { return this; } }
        public IQBBaseRef ItemRef { get { return Item; } }
        public IQBStringType Desc { get { return DescField; } }
        public IQBAmountType Amount { get { return AmountField; } }
    }

    internal sealed class InvoiceAddRq : IInvoiceAdd, IORInvoiceLineAddList
    {
        public readonly BaseRef Customer = new BaseRef();
        public readonly QBDate Date = new QBDate();
        public readonly QBString RefNumberField = new QBString(11);
        public readonly List<InvoiceLineRq> Lines = new List<InvoiceLineRq>();

        public IQBBaseRef CustomerRef { get { return Customer; } }
        public IQBDateType TxnDate { get { return Date; } }
        public IQBStringType RefNumber { get { return RefNumberField; } }
        public IORInvoiceLineAddList ORInvoiceLineAddList { get { return this; } }

        public IORInvoiceLineAdd Append()
        {
            var line = new InvoiceLineRq();
            Lines.Add(line);
            return line;
        }
    }

    internal sealed class InvoiceQueryRq : IInvoiceQuery, IORInvoiceQuery
    {
        public readonly BSTRList TxnIds = new BSTRList();
        public readonly QBBool LineItems = new QBBool();
        public readonly QBBool LinkedTxns = new QBBool();

        public IORInvoiceQuery ORInvoiceQuery { get { return this; } }
        public IBSTRList TxnIDList { get { return TxnIds; } }
        public IQBBoolType IncludeLineItems { get { return LineItems; } }
        public IQBBoolType IncludeLinkedTxns { get { return LinkedTxns; } }
    }

    internal sealed class SetCreditRq : ISetCredit
    {
        public readonly QBId CreditTxnIdField = new QBId();
        public readonly QBAmount AppliedAmountField = new QBAmount();

        public IQBIDType CreditTxnID { get { return CreditTxnIdField; } }
        public IQBAmountType AppliedAmount { get { return AppliedAmountField; } }
    }

    internal sealed class AppliedToTxnRq : IAppliedToTxnAdd, ISetCreditList
    {
        public readonly QBId TxnIdField = new QBId();
        public readonly QBAmount PaymentAmountField = new QBAmount();
        public readonly List<SetCreditRq> Credits = new List<SetCreditRq>();

        public IQBIDType TxnID { get { return TxnIdField; } }
        public IQBAmountType PaymentAmount { get { return PaymentAmountField; } }
        public ISetCreditList SetCreditList { get { return this; } }

        public ISetCredit Append()
        {
            var credit = new SetCreditRq();
            Credits.Add(credit);
            return credit;
        }
    }

    internal sealed class ReceivePaymentAddRq : IReceivePaymentAdd, IORApplyPayment, IAppliedToTxnAddList
    {
        public readonly BaseRef Customer = new BaseRef();
        public readonly QBDate Date = new QBDate();
        public readonly QBAmount Total = new QBAmount();
        public readonly BaseRef PaymentMethod = new BaseRef();
        public readonly List<AppliedToTxnRq> Applied = new List<AppliedToTxnRq>();

        public IQBBaseRef CustomerRef { get { return Customer; } }
        public IQBDateType TxnDate { get { return Date; } }
        public IQBAmountType TotalAmount { get { return Total; } }
        public IQBBaseRef PaymentMethodRef { get { return PaymentMethod; } }
        public IORApplyPayment ORApplyPayment { get { return this; } }
        public IAppliedToTxnAddList AppliedToTxnAddList { get { return this; } }

        public IAppliedToTxnAdd Append()
        {
            var applied = new AppliedToTxnRq();
            Applied.Add(applied);
            return applied;
        }
    }

    internal sealed class CreditMemoLineRq : IORCreditMemoLineAdd, ICreditMemoLineAdd
    {
        public readonly BaseRef Item = new BaseRef();
        public readonly QBString DescField = new QBString(4095);
        public readonly QBAmount AmountField = new QBAmount();

        public ICreditMemoLineAdd CreditMemoLineAdd { get { return this; } }
        public IQBBaseRef ItemRef { get { return Item; } }
        public IQBStringType Desc { get { return DescField; } }
        public IQBAmountType Amount { get { return AmountField; } }
    }

    internal sealed class CreditMemoAddRq : ICreditMemoAdd, IORCreditMemoLineAddList
    {
        public readonly BaseRef Customer = new BaseRef();
        public readonly BaseRef ARAccount = new BaseRef();
        public readonly List<CreditMemoLineRq> Lines = new List<CreditMemoLineRq>();

        public IQBBaseRef CustomerRef { get { return Customer; } }
        public IQBBaseRef ARAccountRef { get { return ARAccount; } }
        public IORCreditMemoLineAddList ORCreditMemoLineAddList { get { return this; } }

        public IORCreditMemoLineAdd Append()
        {
            var line = new CreditMemoLineRq();
            Lines.Add(line);
            return line;
        }
    }

    internal sealed class TxnDelRq : ITxnDel
    {
        public readonly QBEnum<ENTxnDelType> Type = new QBEnum<ENTxnDelType>();
        public readonly QBId TxnIdField = new QBId();

        public IQBENTxnDelTypeType TxnDelType { get { return Type; } }
        public IQBIDType TxnID { get { return TxnIdField; } }
    }

    internal sealed class TxnVoidRq : ITxnVoid
    {
        public readonly QBEnum<ENTxnVoidType> Type = new QBEnum<ENTxnVoidType>();
        public readonly QBId TxnIdField = new QBId();

        public IQBENTxnVoidTypeType TxnVoidType { get { return Type; } }
        public IQBIDType TxnID { get { return TxnIdField; } }
    }

    internal sealed class AccountQueryRq : IAccountQuery, IORAccountListQuery, IAccountListFilter
    {
        public readonly ENAccountTypeList Types = new ENAccountTypeList();

        public IORAccountListQuery ORAccountListQuery { get { return this; } }
        public IAccountListFilter AccountListFilter { get { return this; } }
        public IENAccountTypeList AccountTypeList { get { return Types; } }
    }

    internal sealed class AccountAddRq : IAccountAdd
    {
        public readonly QBString NameField = new QBString(31);
        public readonly QBAccountTypeField Type = new QBAccountTypeField();

        public IQBStringType Name { get { return NameField; } }
        public IQBENAccountTypeType AccountType { get { return Type; } }
    }

    /// <summary>Name filter: a name and how it is matched.</summary>
    internal sealed class NameFilterRq : IORNameFilter, INameFilter
    {
        public readonly QBEnum<ENMatchCriterion> Criterion = new QBEnum<ENMatchCriterion>();
        public readonly QBString NameField = new QBString(31);

        public INameFilter NameFilter { get { return this; } }
        public IQBENMatchCriterionType MatchCriterion { get { return Criterion; } }
        public IQBStringType Name { get { return NameField; } }

        public bool Matches(string name)
        {
            if (!NameField.IsSet) return true;
            var part = NameField.GetValue();
            switch (Criterion.Value)
            {
                case ENMatchCriterion.mcContains: return name.IndexOf(part, System.StringComparison.OrdinalIgnoreCase) >= 0;
                case ENMatchCriterion.mcEndsWith: return name.EndsWith(part, System.StringComparison.OrdinalIgnoreCase);
                default: return name.StartsWith(part, System.StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    internal sealed class PaymentMethodQueryRq : IPaymentMethodQuery, IORPaymentMethodListQuery, IPaymentMethodListFilter
    {
        public readonly NameFilterRq Filter = new NameFilterRq();

        public IORPaymentMethodListQuery ORPaymentMethodListQuery { get { return this; } }
        public IPaymentMethodListFilter PaymentMethodListFilter { get { return this; } }
        public IORNameFilter ORNameFilter { get { return Filter; } }
    }

    internal sealed class PaymentMethodAddRq : IPaymentMethodAdd
    {
        public readonly QBString NameField = new QBString(31);
        public readonly QBBool Active = new QBBool();
        public readonly QBEnum<ENPaymentMethodType> Type = new QBEnum<ENPaymentMethodType>();
        public readonly BSTRList RetElements = new BSTRList();

        public IQBStringType Name { get { return NameField; } }
        public IQBBoolType IsActive { get { return Active; } }
        public IQBENPaymentMethodTypeType PaymentMethodType { get { return Type; } }
        public IBSTRList IncludeRetElementList { get { return RetElements; } }
    }

    internal sealed class ItemServiceQueryRq : IItemServiceQuery, IORListQueryWithOwnerIDAndClass, IListWithClassFilter
    {
        public readonly NameFilterRq Filter = new NameFilterRq();

        public IORListQueryWithOwnerIDAndClass ORListQueryWithOwnerIDAndClass { get { return this; } }
        public IListWithClassFilter ListWithClassFilter { get { return this; } }
        public IORNameFilter ORNameFilter { get { return Filter; } }
    }

    internal sealed class ItemServiceAddRq : IItemServiceAdd, IORSalesPurchase, ISalesOrPurchase, IORPrice
    {
        public readonly QBString NameField = new QBString(31);
        public readonly QBString DescField = new QBString(4095);
        public readonly QBAmount PriceField = new QBAmount();
        public readonly BaseRef Account = new BaseRef();

        public IQBStringType Name { get { return NameField; } }
        public IORSalesPurchase ORSalesPurchase { get { return this; } }
        public ISalesOrPurchase SalesOrPurchase { get { return this; } }
        public IQBStringType Desc { get { return DescField; } }
        public IORPrice ORPrice { get { return this; } }
        public IQBPriceType Price { get { return PriceField; } }
        public IQBBaseRef AccountRef { get { return Account; } }
    }
}
