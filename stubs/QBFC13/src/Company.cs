// Stand-in for QuickBooks itself (the host program the SDK talks to), which can't be had: an in-memory
// company file, read from and written back to the file BeginSession names (XML), and the engine that
// answers each request of a message set from it with QuickBooks' status codes: 0 OK, 1 no match for a
// filter, 500 an ID or name of a list not found (Detail null), 3090 invalid character, 3100 name in use,
// 3120 object not found, 3140 invalid reference, 3170 cannot be modified, 3180 cannot be added,
// 3200 out-of-date edit sequence, 3210 other validation errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using QBFC13Lib;

namespace QuickBooksStandIn
{
    /// <summary>Customers, jobs, vendors, employees and other names share one name list.</summary>
    public class NameRecord
    {
        public string ListID;
        public string EditSequence;
        /// <summary>Customer (customers and jobs), Vendor, Employee or OtherName.</summary>
        public string Kind = "Customer";
        public string Name;
        public string ParentListID;
        public string CompanyName;
        public string Salutation;
        public string FirstName;
        public string MiddleName;
        public string LastName;
        public string Suffix;
        public string Addr1;
        public string Addr2;
        public string Addr3;
        public string City;
        public string State;
        public string PostalCode;
        public string Country;
        public string Phone;
        public string Email;
        public ENJobStatus? JobStatus;
    }

    /// <summary>An account, payment method or service item.</summary>
    public class ListRecord
    {
        public string ListID;
        public string Name;
        public ENAccountType AccountType;
        public string Desc;
        public double Price;
        public string AccountListID;
    }

    public class LineRecord
    {
        public string ItemListID;
        public string Desc;
        public double Amount;
    }

    /// <summary>On an invoice: a payment or credit memo applied to it. On a payment: an invoice it pays.</summary>
    public class LinkRecord
    {
        public string TxnID;
        public double Amount;
        public string CreditTxnID;
        public double CreditAmount;
    }

    /// <summary>An invoice, payment or credit memo.</summary>
    public class TxnRecord
    {
        public string TxnID;
        public string CustomerListID;
        public string ARAccountListID;
        public string PaymentMethodListID;
        public string RefNumber;
        public DateTime TxnDate;
        public double Total;
        /// <summary>Invoice: balance still due. Credit memo: credit not yet used.</summary>
        public double Balance;
        public bool Voided;
        public List<LineRecord> Lines = new List<LineRecord>();
        public List<LinkRecord> Links = new List<LinkRecord>();
    }

    [XmlRoot("QuickBooksCompany")]
    public class CompanyFile
    {
        public string CompanyName = "Stand-in Company";
        public long Counter;
        public long LastEditSequence;
        public List<NameRecord> Names = new List<NameRecord>();
        public List<ListRecord> Accounts = new List<ListRecord>();
        public List<ListRecord> PaymentMethods = new List<ListRecord>();
        public List<ListRecord> ServiceItems = new List<ListRecord>();
        public List<TxnRecord> Invoices = new List<TxnRecord>();
        public List<TxnRecord> Payments = new List<TxnRecord>();
        public List<TxnRecord> CreditMemos = new List<TxnRecord>();

        private static long UnixNow { get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; } }

        public string NewListID()
        {
            return string.Format("8000{0:X4}-{1}", ++Counter, UnixNow);
        }

        public string NewTxnID()
        {
            return string.Format("{0:X}-{1}", ++Counter, UnixNow);
        }

        public string NewEditSequence()
        {
            LastEditSequence = Math.Max(UnixNow, LastEditSequence + 1);
            return LastEditSequence.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>What a new company file holds: a chart of accounts without an income account, two payment methods, a sample customer with a job and a vendor.</summary>
        public static CompanyFile CreateSample()
        {
            var company = new CompanyFile();
            company.Accounts.Add(new ListRecord { ListID = company.NewListID(), Name = "Accounts Receivable", AccountType = ENAccountType.atAccountsReceivable });
            company.Accounts.Add(new ListRecord { ListID = company.NewListID(), Name = "Checking", AccountType = ENAccountType.atBank });
            company.PaymentMethods.Add(new ListRecord { ListID = company.NewListID(), Name = "Cash" });
            company.PaymentMethods.Add(new ListRecord { ListID = company.NewListID(), Name = "Check" });
            var sample = new NameRecord { ListID = company.NewListID(), EditSequence = company.NewEditSequence(), Name = "Sample Client", CompanyName = "Sample Client" };
            company.Names.Add(sample);
            company.Names.Add(new NameRecord { ListID = company.NewListID(), EditSequence = company.NewEditSequence(), Name = "Lease", ParentListID = sample.ListID, JobStatus = ENJobStatus.jsInProgress });
            company.Names.Add(new NameRecord { ListID = company.NewListID(), EditSequence = company.NewEditSequence(), Name = "Paper Supplies", Kind = "Vendor", CompanyName = "Paper Supplies" });
            return company;
        }

        public static CompanyFile Load(string path)
        {
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                var sample = CreateSample();
                sample.Save(path);
                return sample;
            }
            using (var stream = File.OpenRead(path))
            {
                return (CompanyFile)new XmlSerializer(typeof(CompanyFile)).Deserialize(stream);
            }
        }

        public void Save(string path)
        {
            var temp = path + ".tmp";
            using (var stream = File.Create(temp))
            {
                new XmlSerializer(typeof(CompanyFile)).Serialize(stream, this);
            }
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        public NameRecord FindName(string listId)
        {
            return listId == null ? null : Names.FirstOrDefault(n => n.ListID == listId);
        }

        /// <summary>"Customer:Job" for a job, the name for anything else.</summary>
        public string FullName(NameRecord r)
        {
            var parent = FindName(r.ParentListID);
            return parent == null ? r.Name : FullName(parent) + ":" + r.Name;
        }

        public NameRecord FindCustomerByFullName(string fullName)
        {
            return Names.FirstOrDefault(n => n.Kind == "Customer" && string.Equals(FullName(n), fullName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Answers the requests of a message set from a company file.</summary>
    internal sealed class CompanyEngine
    {
        private const string Info = "Info";
        private const string Warn = "Warn";
        private const string Error = "Error";

        private readonly CompanyFile _company;

        public CompanyEngine(CompanyFile company)
        {
            _company = company;
        }

        /// <summary>Whether the last request changed the company (the session then writes the file).</summary>
        public bool Changed { get; private set; }

        private static Response Ok(ENResponseType type, IQBBase detail)
        {
            return new Response(type, 0, Info, "Status OK", detail);
        }

        private static Response Fail(ENResponseType type, int code, string message)
        {
            return new Response(type, code, Error, message, null);
        }

        private static Response NoMatch(ENResponseType type)
        {
            return new Response(type, 1, Info, "A query request did not find a matching object in QuickBooks", null);
        }

        private static Response NotFound(ENResponseType type, string what)
        {
            return new Response(type, 500, Warn, string.Format("The query request has not been fully completed. There was a required element (\"{0}\") that could not be found in QuickBooks.", what), null);
        }

        public IResponse Process(IQBBase request)
        {
            Changed = false;
            if (request is HostQueryRq) return HostQuery();
            if (request is CustomerQueryRq) return CustomerQuery((CustomerQueryRq)request);
            if (request is CustomerAddRq) return CustomerAdd((CustomerAddRq)request);
            if (request is CustomerModRq) return CustomerMod((CustomerModRq)request);
            if (request is InvoiceAddRq) return InvoiceAdd((InvoiceAddRq)request);
            if (request is InvoiceQueryRq) return InvoiceQuery((InvoiceQueryRq)request);
            if (request is TxnVoidRq) return TxnVoid((TxnVoidRq)request);
            if (request is ReceivePaymentAddRq) return ReceivePaymentAdd((ReceivePaymentAddRq)request);
            if (request is CreditMemoAddRq) return CreditMemoAdd((CreditMemoAddRq)request);
            if (request is TxnDelRq) return TxnDel((TxnDelRq)request);
            if (request is AccountQueryRq) return AccountQuery((AccountQueryRq)request);
            if (request is AccountAddRq) return AccountAdd((AccountAddRq)request);
            if (request is PaymentMethodQueryRq) return PaymentMethodQuery((PaymentMethodQueryRq)request);
            if (request is PaymentMethodAddRq) return PaymentMethodAdd((PaymentMethodAddRq)request);
            if (request is ItemServiceQueryRq) return ItemServiceQuery((ItemServiceQueryRq)request);
            if (request is ItemServiceAddRq) return ItemServiceAdd((ItemServiceAddRq)request);
            throw new NotSupportedException("Request not supported by the stand-in: " + request.GetType().Name);
        }

        private IResponse HostQuery()
        {
            var versions = Enumerable.Range(1, 13).Select(v => v.ToString(CultureInfo.InvariantCulture) + ".0");
            return Ok(ENResponseType.rtHostQueryRs, new HostRet
            {
                ProductName = QBString.Of("QuickBooks (stand-in)"),
                MajorVersion = QBString.Of("23"),
                MinorVersion = QBString.Of("0"),
                SupportedQBXMLVersionList = BSTRList.Of(versions),
                IsAutomaticLogin = QBBool.Of(true)
            });
        }

        #region Names

        private IResponse CustomerQuery(CustomerQueryRq rq)
        {
            const ENResponseType type = ENResponseType.rtCustomerQueryRs;
            List<NameRecord> found;
            if (rq.ListIds.Count > 0)
            {
                found = rq.ListIds.Items.Select(id => _company.Names.FirstOrDefault(n => n.Kind == "Customer" && n.ListID == id)).Where(n => n != null).ToList();
                if (found.Count == 0) return NotFound(type, rq.ListIds.GetAt(0));
            }
            else if (rq.FullNames.Count > 0)
            {
                found = rq.FullNames.Items.Select(_company.FindCustomerByFullName).Where(n => n != null).ToList();
                if (found.Count == 0) return NotFound(type, rq.FullNames.GetAt(0));
            }
            else
            {
                found = _company.Names.Where(n => n.Kind == "Customer").ToList();
                if (found.Count == 0) return NoMatch(type);
            }
            return Ok(type, new CustomerRetList(found.Select(n => new CustomerRet(n, _company))));
        }

        private static string InvalidCharacter(string name)
        {
            if (name.IndexOf(':') >= 0) return "colon";
            if (name.IndexOf('\t') >= 0) return "tab";
            return null;
        }

        /// <summary>Another element of the name list with the same full name as a new or renamed one.</summary>
        private NameRecord NameInUse(string name, string parentListId, string exceptListId)
        {
            return _company.Names.FirstOrDefault(n => n.ListID != exceptListId && n.ParentListID == parentListId && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private NameRecord FindCustomer(BaseRef reference)
        {
            if (reference.ListIdValue != null) return _company.Names.FirstOrDefault(n => n.Kind == "Customer" && n.ListID == reference.ListIdValue);
            return reference.FullNameValue != null ? _company.FindCustomerByFullName(reference.FullNameValue) : null;
        }

        private static string RefText(BaseRef reference)
        {
            return reference.ListIdValue ?? reference.FullNameValue ?? string.Empty;
        }

        private static void Apply(QBString field, Action<string> set)
        {
            if (field.IsSet) set(field.GetValue().Length == 0 ? null : field.GetValue());
        }

        private static void ApplyFields(CustomerFieldsRq rq, NameRecord customer)
        {
            Apply(rq.Company, v => customer.CompanyName = v);
            Apply(rq.Salutation_, v => customer.Salutation = v);
            Apply(rq.First, v => customer.FirstName = v);
            Apply(rq.Middle, v => customer.MiddleName = v);
            Apply(rq.Last, v => customer.LastName = v);
            Apply((QBString)rq.Bill.Addr1, v => customer.Addr1 = v);
            Apply((QBString)rq.Bill.Addr2, v => customer.Addr2 = v);
            Apply((QBString)rq.Bill.Addr3, v => customer.Addr3 = v);
            Apply((QBString)rq.Bill.City, v => customer.City = v);
            Apply((QBString)rq.Bill.State, v => customer.State = v);
            Apply((QBString)rq.Bill.PostalCode, v => customer.PostalCode = v);
            Apply((QBString)rq.Bill.Country, v => customer.Country = v);
            Apply(rq.PhoneField, v => customer.Phone = v);
            Apply(rq.EmailField, v => customer.Email = v);
        }

        private IResponse CustomerAdd(CustomerAddRq rq)
        {
            const ENResponseType type = ENResponseType.rtCustomerAddRs;
            var name = rq.NameField.IsSet ? rq.NameField.GetValue() : string.Empty;
            if (name.Trim().Length == 0) return Fail(type, 3180, "There is a missing element: \"Name\". The customer cannot be added.");
            var bad = InvalidCharacter(name);
            if (bad != null) return Fail(type, 3090, string.Format("The customer name \"{0}\" in field \"Name\" contains an invalid character: {1}", name, bad));

            NameRecord parent = null;
            if (rq.Parent.IsSet)
            {
                parent = FindCustomer(rq.Parent);
                if (parent == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Customer \"{0}\" in the Customer.", RefText(rq.Parent)));
            }
            var parentId = parent == null ? null : parent.ListID;
            if (NameInUse(name, parentId, null) != null) return Fail(type, 3100, string.Format("The name \"{0}\" of the list element is already in use.", name));

            var record = new NameRecord
            {
                ListID = _company.NewListID(),
                EditSequence = _company.NewEditSequence(),
                Name = name,
                ParentListID = parentId,
                JobStatus = parent == null ? (ENJobStatus?)null : ENJobStatus.jsNone
            };
            ApplyFields(rq, record);
            _company.Names.Add(record);
            Changed = true;
            return Ok(type, new CustomerRet(record, _company));
        }

        private IResponse CustomerMod(CustomerModRq rq)
        {
            const ENResponseType type = ENResponseType.rtCustomerModRs;
            var record = _company.Names.FirstOrDefault(n => n.Kind == "Customer" && n.ListID == rq.ListIdField.GetValue());
            if (record == null) return Fail(type, 3120, string.Format("Object \"{0}\" specified in the request cannot be found.", rq.ListIdField.GetValue()));
            if (rq.EditSequenceField.GetValue() != record.EditSequence) return Fail(type, 3200, string.Format("The provided edit sequence \"{0}\" is out-of-date.", rq.EditSequenceField.GetValue()));

            var parentId = record.ParentListID;
            if (rq.Parent.IsSet)
            {
                var parent = FindCustomer(rq.Parent);
                if (parent == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Customer \"{0}\" in the Customer.", RefText(rq.Parent)));
                parentId = parent.ListID;
            }
            var name = record.Name;
            if (rq.NameField.IsSet && rq.NameField.GetValue().Length > 0)
            {
                name = rq.NameField.GetValue();
                var bad = InvalidCharacter(name);
                if (bad != null) return Fail(type, 3090, string.Format("The customer name \"{0}\" in field \"Name\" contains an invalid character: {1}", name, bad));
            }
            if (NameInUse(name, parentId, record.ListID) != null)
            {
                return Fail(type, 3170, string.Format("There was an error when modifying a Customer list, element \"{0}\". The name \"{1}\" is already in use.", record.ListID, name));
            }

            record.Name = name;
            record.ParentListID = parentId;
            ApplyFields(rq, record);
            record.EditSequence = _company.NewEditSequence();
            Changed = true;
            return Ok(type, new CustomerRet(record, _company));
        }

        #endregion

        #region Transactions

        private ListRecord FindItem(BaseRef reference)
        {
            return _company.ServiceItems.FirstOrDefault(i => i.ListID == reference.ListIdValue || (reference.ListIdValue == null && string.Equals(i.Name, reference.FullNameValue, StringComparison.OrdinalIgnoreCase)));
        }

        private ListRecord DefaultReceivables()
        {
            var ar = _company.Accounts.FirstOrDefault(a => a.AccountType == ENAccountType.atAccountsReceivable);
            if (ar == null)
            {
                ar = new ListRecord { ListID = _company.NewListID(), Name = "Accounts Receivable", AccountType = ENAccountType.atAccountsReceivable };
                _company.Accounts.Add(ar);
            }
            return ar;
        }

        private static InvoiceRet InvoiceRet(TxnRecord invoice, bool withLinks, CompanyFile company)
        {
            var ar = company.Accounts.FirstOrDefault(a => a.ListID == invoice.ARAccountListID);
            return new InvoiceRet
            {
                TxnID = QBId.Of(invoice.TxnID),
                ARAccountRef = new BaseRef(invoice.ARAccountListID, ar == null ? null : ar.Name),
                BalanceRemaining = QBAmount.Of(invoice.Balance),
                LinkedTxnList = withLinks && invoice.Links.Count > 0
                    ? new LinkedTxnList(invoice.Links.Select(l => (ILinkedTxn)new LinkedTxn { TxnID = QBId.Of(l.TxnID), Amount = QBAmount.Of(-l.Amount) }))
                    : null
            };
        }

        private IResponse InvoiceAdd(InvoiceAddRq rq)
        {
            const ENResponseType type = ENResponseType.rtInvoiceAddRs;
            var customer = FindCustomer(rq.Customer);
            if (customer == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Customer \"{0}\" in the Invoice.", RefText(rq.Customer)));
            if (rq.Lines.Count == 0) return Fail(type, 3180, "There is a missing element: \"InvoiceLineAdd\". The invoice cannot be added.");
            var invoice = new TxnRecord
            {
                TxnID = _company.NewTxnID(),
                CustomerListID = customer.ListID,
                ARAccountListID = DefaultReceivables().ListID,
                RefNumber = rq.RefNumberField.IsSet ? rq.RefNumberField.GetValue() : null,
                TxnDate = rq.Date.IsSet ? rq.Date.Value : DateTime.Today
            };
            foreach (var line in rq.Lines)
            {
                var item = FindItem(line.Item);
                if (item == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Item \"{0}\" in the Invoice line.", RefText(line.Item)));
                invoice.Lines.Add(new LineRecord { ItemListID = item.ListID, Desc = line.DescField.GetValue(), Amount = line.AmountField.GetValue() });
            }
            invoice.Total = invoice.Balance = Math.Round(invoice.Lines.Sum(l => l.Amount), 2);
            _company.Invoices.Add(invoice);
            Changed = true;
            return Ok(type, InvoiceRet(invoice, false, _company));
        }

        private IResponse InvoiceQuery(InvoiceQueryRq rq)
        {
            const ENResponseType type = ENResponseType.rtInvoiceQueryRs;
            var withLinks = rq.LinkedTxns.IsSet && rq.LinkedTxns.GetValue();
            List<TxnRecord> found;
            if (rq.TxnIds.Count > 0)
            {
                found = rq.TxnIds.Items.Select(id => _company.Invoices.FirstOrDefault(i => i.TxnID == id)).Where(i => i != null).ToList();
                if (found.Count == 0) return NotFound(type, rq.TxnIds.GetAt(0));
            }
            else
            {
                found = _company.Invoices.ToList();
                if (found.Count == 0) return NoMatch(type);
            }
            return Ok(type, new InvoiceRetList(found.Select(i => (IInvoiceRet)InvoiceRet(i, withLinks, _company))));
        }

        private IResponse TxnVoid(TxnVoidRq rq)
        {
            const ENResponseType type = ENResponseType.rtTxnVoidRs;
            var invoice = rq.Type.Value == ENTxnVoidType.tvtInvoice ? _company.Invoices.FirstOrDefault(i => i.TxnID == rq.TxnIdField.GetValue()) : null;
            if (invoice == null) return Fail(type, 3120, string.Format("Object \"{0}\" specified in the request cannot be found.", rq.TxnIdField.GetValue()));
            if (invoice.Links.Count > 0) return Fail(type, 3170, string.Format("The invoice \"{0}\" has payments applied and cannot be voided.", invoice.TxnID));
            invoice.Voided = true;
            invoice.Total = invoice.Balance = 0;
            foreach (var line in invoice.Lines) line.Amount = 0;
            Changed = true;
            return Ok(type, null);
        }

        private IResponse ReceivePaymentAdd(ReceivePaymentAddRq rq)
        {
            const ENResponseType type = ENResponseType.rtReceivePaymentAddRs;
            var customer = FindCustomer(rq.Customer);
            if (customer == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Customer \"{0}\" in the ReceivePayment.", RefText(rq.Customer)));
            ListRecord method = null;
            if (rq.PaymentMethod.IsSet)
            {
                method = _company.PaymentMethods.FirstOrDefault(m => m.ListID == rq.PaymentMethod.ListIdValue || string.Equals(m.Name, rq.PaymentMethod.FullNameValue, StringComparison.OrdinalIgnoreCase));
                if (method == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks PaymentMethod \"{0}\" in the ReceivePayment.", RefText(rq.PaymentMethod)));
            }

            // Check every application before changing anything.
            foreach (var applied in rq.Applied)
            {
                var invoice = _company.Invoices.FirstOrDefault(i => i.TxnID == applied.TxnIdField.GetValue());
                if (invoice == null || invoice.CustomerListID != customer.ListID) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Invoice \"{0}\" in the ReceivePayment.", applied.TxnIdField.GetValue()));
                var credit = applied.Credits.Sum(cr => cr.AppliedAmountField.GetValue());
                var cash = applied.PaymentAmountField.IsSet ? applied.PaymentAmountField.GetValue() : 0;
                if (Math.Round(cash + credit, 2) > invoice.Balance) return Fail(type, 3210, string.Format("The amount applied to the transaction \"{0}\" exceeds its open balance of {1}.", invoice.TxnID, invoice.Balance.ToString("0.00", CultureInfo.InvariantCulture)));
                foreach (var cr in applied.Credits)
                {
                    var memo = _company.CreditMemos.FirstOrDefault(m => m.TxnID == cr.CreditTxnIdField.GetValue());
                    if (memo == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks CreditMemo \"{0}\" in the ReceivePayment.", cr.CreditTxnIdField.GetValue()));
                    if (cr.AppliedAmountField.GetValue() > memo.Balance) return Fail(type, 3210, string.Format("The credit applied from \"{0}\" exceeds its remaining credit.", memo.TxnID));
                }
            }

            var payment = new TxnRecord
            {
                TxnID = _company.NewTxnID(),
                CustomerListID = customer.ListID,
                PaymentMethodListID = method == null ? null : method.ListID,
                TxnDate = rq.Date.IsSet ? rq.Date.Value : DateTime.Today,
                Total = rq.Total.IsSet ? rq.Total.GetValue() : 0
            };
            foreach (var applied in rq.Applied)
            {
                var invoice = _company.Invoices.First(i => i.TxnID == applied.TxnIdField.GetValue());
                if (applied.PaymentAmountField.IsSet && applied.PaymentAmountField.GetValue() != 0)
                {
                    var cash = applied.PaymentAmountField.GetValue();
                    invoice.Balance = Math.Round(invoice.Balance - cash, 2);
                    invoice.Links.Add(new LinkRecord { TxnID = payment.TxnID, Amount = cash });
                    payment.Links.Add(new LinkRecord { TxnID = invoice.TxnID, Amount = cash });
                }
                foreach (var cr in applied.Credits)
                {
                    var memo = _company.CreditMemos.First(m => m.TxnID == cr.CreditTxnIdField.GetValue());
                    var amount = cr.AppliedAmountField.GetValue();
                    memo.Balance = Math.Round(memo.Balance - amount, 2);
                    invoice.Balance = Math.Round(invoice.Balance - amount, 2);
                    invoice.Links.Add(new LinkRecord { TxnID = memo.TxnID, Amount = amount });
                    payment.Links.Add(new LinkRecord { TxnID = invoice.TxnID, CreditTxnID = memo.TxnID, CreditAmount = amount });
                }
            }
            _company.Payments.Add(payment);
            Changed = true;
            return Ok(type, new TxnRet(payment.TxnID));
        }

        private IResponse CreditMemoAdd(CreditMemoAddRq rq)
        {
            const ENResponseType type = ENResponseType.rtCreditMemoAddRs;
            var customer = FindCustomer(rq.Customer);
            if (customer == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Customer \"{0}\" in the CreditMemo.", RefText(rq.Customer)));
            var ar = rq.ARAccount.IsSet ? _company.Accounts.FirstOrDefault(a => a.ListID == rq.ARAccount.ListIdValue || string.Equals(a.Name, rq.ARAccount.FullNameValue, StringComparison.OrdinalIgnoreCase)) : DefaultReceivables();
            if (ar == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Account \"{0}\" in the CreditMemo.", RefText(rq.ARAccount)));
            var memo = new TxnRecord { TxnID = _company.NewTxnID(), CustomerListID = customer.ListID, ARAccountListID = ar.ListID, TxnDate = DateTime.Today };
            foreach (var line in rq.Lines)
            {
                var item = FindItem(line.Item);
                if (item == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Item \"{0}\" in the CreditMemo line.", RefText(line.Item)));
                memo.Lines.Add(new LineRecord { ItemListID = item.ListID, Desc = line.DescField.GetValue(), Amount = line.AmountField.GetValue() });
            }
            memo.Total = memo.Balance = Math.Round(memo.Lines.Sum(l => l.Amount), 2);
            _company.CreditMemos.Add(memo);
            Changed = true;
            return Ok(type, new TxnRet(memo.TxnID));
        }

        /// <summary>Takes a payment's or credit memo's amounts off the invoices it was applied to.</summary>
        private void Unapply(string txnId)
        {
            foreach (var invoice in _company.Invoices)
            {
                foreach (var link in invoice.Links.Where(l => l.TxnID == txnId).ToList())
                {
                    invoice.Balance = Math.Round(invoice.Balance + link.Amount, 2);
                    invoice.Links.Remove(link);
                }
            }
        }

        private IResponse TxnDel(TxnDelRq rq)
        {
            const ENResponseType type = ENResponseType.rtTxnDelRs;
            var txnId = rq.TxnIdField.GetValue();
            if (rq.Type.Value == ENTxnDelType.tdtReceivePayment)
            {
                var payment = _company.Payments.FirstOrDefault(p => p.TxnID == txnId);
                if (payment == null) return Fail(type, 3120, string.Format("Object \"{0}\" specified in the request cannot be found.", txnId));
                Unapply(payment.TxnID);
                foreach (var link in payment.Links.Where(l => l.CreditTxnID != null))
                {
                    var memo = _company.CreditMemos.FirstOrDefault(m => m.TxnID == link.CreditTxnID);
                    if (memo != null) memo.Balance = Math.Round(memo.Balance + link.CreditAmount, 2);
                    var invoice = _company.Invoices.FirstOrDefault(i => i.TxnID == link.TxnID);
                    if (invoice != null)
                    {
                        invoice.Balance = Math.Round(invoice.Balance + link.CreditAmount, 2);
                        invoice.Links.RemoveAll(l => l.TxnID == link.CreditTxnID);
                    }
                }
                _company.Payments.Remove(payment);
            }
            else if (rq.Type.Value == ENTxnDelType.tdtCreditMemo)
            {
                var memo = _company.CreditMemos.FirstOrDefault(m => m.TxnID == txnId);
                if (memo == null) return Fail(type, 3120, string.Format("Object \"{0}\" specified in the request cannot be found.", txnId));
                Unapply(memo.TxnID);
                foreach (var payment in _company.Payments.ToList())
                {
                    payment.Links.RemoveAll(l => l.CreditTxnID == memo.TxnID);
                    if (payment.Links.Count == 0 && payment.Total == 0) _company.Payments.Remove(payment);
                }
                _company.CreditMemos.Remove(memo);
            }
            else
            {
                return Fail(type, 3120, string.Format("Object \"{0}\" specified in the request cannot be found.", txnId));
            }
            Changed = true;
            return Ok(type, null);
        }

        #endregion

        #region Accounts, payment methods, items

        private IResponse AccountQuery(AccountQueryRq rq)
        {
            const ENResponseType type = ENResponseType.rtAccountQueryRs;
            var found = _company.Accounts.Where(a => rq.Types.Items.Count == 0 || rq.Types.Items.Contains(a.AccountType)).ToList();
            if (found.Count == 0) return NoMatch(type);
            return Ok(type, new AccountRetList(found.Select(a => (IAccountRet)new AccountRet(a))));
        }

        private static bool NameMissing(QBString name)
        {
            return !name.IsSet || name.GetValue().Trim().Length == 0;
        }

        private IResponse AccountAdd(AccountAddRq rq)
        {
            const ENResponseType type = ENResponseType.rtAccountAddRs;
            if (NameMissing(rq.NameField) || !rq.Type.IsSet) return Fail(type, 3180, "There is a missing element: \"Name\" or \"AccountType\". The account cannot be added.");
            var name = rq.NameField.GetValue();
            if (_company.Accounts.Any(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))) return Fail(type, 3100, string.Format("The name \"{0}\" of the list element is already in use.", name));
            var account = new ListRecord { ListID = _company.NewListID(), Name = name, AccountType = rq.Type.Value };
            _company.Accounts.Add(account);
            Changed = true;
            return Ok(type, new AccountRet(account));
        }

        private IResponse PaymentMethodQuery(PaymentMethodQueryRq rq)
        {
            const ENResponseType type = ENResponseType.rtPaymentMethodQueryRs;
            var found = _company.PaymentMethods.Where(m => rq.Filter.Matches(m.Name)).ToList();
            return found.Count == 0 ? NoMatch(type) : Ok(type, new PaymentMethodRetList(found.Select(m => (IPaymentMethodRet)new PaymentMethodRet(m))));
        }

        private IResponse PaymentMethodAdd(PaymentMethodAddRq rq)
        {
            const ENResponseType type = ENResponseType.rtPaymentMethodAddRs;
            if (NameMissing(rq.NameField)) return Fail(type, 3180, "There is a missing element: \"Name\". The payment method cannot be added.");
            var name = rq.NameField.GetValue();
            if (_company.PaymentMethods.Any(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase))) return Fail(type, 3100, string.Format("The name \"{0}\" of the list element is already in use.", name));
            _company.PaymentMethods.Add(new ListRecord { ListID = _company.NewListID(), Name = name });
            Changed = true;
            return Ok(type, null);
        }

        private IResponse ItemServiceQuery(ItemServiceQueryRq rq)
        {
            const ENResponseType type = ENResponseType.rtItemServiceQueryRs;
            var found = _company.ServiceItems.Where(i => rq.Filter.Matches(i.Name)).ToList();
            if (found.Count == 0) return NoMatch(type);
            return Ok(type, new ItemServiceRetList(found.Select(i => (IItemServiceRet)new ItemServiceRet(i))));
        }

        private IResponse ItemServiceAdd(ItemServiceAddRq rq)
        {
            const ENResponseType type = ENResponseType.rtItemServiceAddRs;
            if (NameMissing(rq.NameField)) return Fail(type, 3180, "There is a missing element: \"Name\". The item cannot be added.");
            var name = rq.NameField.GetValue();
            if (_company.ServiceItems.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))) return Fail(type, 3100, string.Format("The name \"{0}\" of the list element is already in use.", name));
            var account = _company.Accounts.FirstOrDefault(a => a.ListID == rq.Account.ListIdValue || string.Equals(a.Name, rq.Account.FullNameValue, StringComparison.OrdinalIgnoreCase));
            if (account == null) return Fail(type, 3140, string.Format("There is an invalid reference to QuickBooks Account \"{0}\" in the ItemService.", RefText(rq.Account)));
            var item = new ListRecord { ListID = _company.NewListID(), Name = name, Desc = rq.DescField.GetValue(), Price = rq.PriceField.GetValue(), AccountListID = account.ListID };
            _company.ServiceItems.Add(item);
            Changed = true;
            return Ok(type, new ItemServiceRet(item));
        }

        #endregion
    }
}
