using System;
using System.Linq;
using MellaLor.QuickBooks.Models;
using Xunit;

namespace MellaLor.QuickBooks.Tests
{
    /// <summary>
    /// Each sync workflow through the app's sync run: records on the web service stand-in end up in
    /// the stand-in company file, and the ids QuickBooks gives them come back to the web service.
    /// </summary>
    [Collection("QuickBooks")]
    public class SyncWorkflowTests
    {
        private readonly QuickBooksFixture _fixture;

        public SyncWorkflowTests(QuickBooksFixture fixture)
        {
            _fixture = fixture;
        }

        internal static QBCustomer Person(string id, string first, string last)
        {
            return new QBCustomer
            {
                Id = id,
                FirstName = first,
                LastName = last,
                CompanyName = string.Empty,
                Email = first.ToLowerInvariant() + "@example.com",
                Phone = "555-0100",
                ShippingAddress = new QBAddress { AddressLine1 = "1 Main St", City = "Springfield", StateCode = "IL", Zip = "62701", CountryCode = "US" }
            };
        }

        internal static QBJob Matter(string id, string clientId, string name)
        {
            return new QBJob { Id = id, ClientContactId = clientId, Name = name };
        }

        internal static QBInvoice Invoice(string id, string clientId, string matterId, string number, params QBLineItem[] lines)
        {
            return new QBInvoice { Id = id, ClientId = clientId, MatterId = matterId, InvoiceDisplayNumber = number, InvoiceDate = new DateTime(2024, 3, 1), LineItems = lines };
        }

        internal static QBPayment Payment(string id, string clientId, string matterId, string invoiceId, string form, decimal amount)
        {
            return new QBPayment { PaymentId = id, ClientId = clientId, MatterId = matterId, InvoiceId = invoiceId, PaymentForm = form, TotalAmount = amount, TransactionType = "Payment", PaymentDate = new DateTime(2024, 3, 15) };
        }

        [Fact]
        public void Clients_ClientBecomesCustomer_AndStaysLinked()
        {
            using (var run = _fixture.NewRun())
            {
                run.Seed("clients", Person("c1", "Ann", "Lee"));

                var sync = run.Sync();

                var client = Assert.Single(sync.Clients);
                Assert.Equal("Complete", client.SyncStatus);
                var customer = run.Session.QbFacade.GetCustomersByName("Ann Lee");
                Assert.NotNull(customer);
                Assert.Equal(customer.QuickBookId, client.Context.QuickBookId);
                Assert.Equal("ann@example.com", customer.Email);
                Assert.Equal("Springfield", customer.ShippingAddress.City);

                // The web service kept the link: the next run has nothing to send.
                Assert.Empty(run.Sync().Clients);
            }
        }

        [Fact]
        public void Matters_MatterBecomesJobOfItsClientsCustomer()
        {
            using (var run = _fixture.NewRun())
            {
                run.Seed("clients", Person("c1", "Bo", "Diaz"));
                run.Seed("matters", Matter("m1", "c1", "Lease 2024"));

                var sync = run.Sync();

                var matter = Assert.Single(sync.Matters);
                Assert.Equal("Complete", matter.SyncStatus);
                Assert.Equal("Create", matter.OperationType);
                var customerId = sync.Clients.Single().Context.QuickBookId;
                var job = run.Session.QbFacade.GetQuickbooksJob(customerId, "Lease 2024");
                Assert.NotNull(job);
                Assert.Equal(job.ListID.GetValue(), matter.Context.QuickBooksId);
                Assert.Equal(customerId, matter.Context.QuickBooksClientId);

                // An update that leaves the name alone still modifies the job and keeps its QuickBooks name.
                matter.Context.Name = "Lease 2025";
                Assert.Equal(matter.Context.QuickBooksId, run.Session.QbFacade.UpdateJobInQB(matter.Context));
                Assert.Equal("Lease 2024", matter.Context.Name);
            }
        }

        [Fact]
        public void Invoices_InvoiceIsAddedToTheJob_AndItsIdComesBack()
        {
            using (var run = _fixture.NewRun())
            {
                run.Seed("clients", Person("c1", "Cy", "Ng"));
                run.Seed("matters", Matter("m1", "c1", "Estate"));
                run.Seed("invoices", Invoice("i1", "c1", "m1", "INV-1",
                    new QBLineItem { ItemType = "Fees", Description = "Advice", Amount = 100 },
                    new QBLineItem { ItemType = "Expenses", Description = "Filing", Amount = 20.5 }));

                var sync = run.Sync();

                var invoice = Assert.Single(sync.Invoices);
                Assert.Equal("Complete", invoice.SyncStatus);
                var txnId = invoice.Context.QuickBooksInvoiceId;
                Assert.False(string.IsNullOrEmpty(txnId));
                Assert.True(run.Session.QbFacade.InvoiceExists(null, null, txnId));
                Assert.NotNull(run.Session.QbFacade.InvoiceAccount(txnId));
                // The line-item types became service items, the accounts and payment types exist.
                Assert.Contains(run.Context.LineItemTypes, t => t.Name == "Fees" && !string.IsNullOrEmpty(t.ItemId));
                Assert.True(run.Session.QbFacade.PaymentTypeExists("WireTransfer"));
            }
        }

        [Fact]
        public void Payments_PaymentAndCreditAreAppliedToTheInvoice()
        {
            using (var run = _fixture.NewRun())
            {
                run.Seed("clients", Person("c1", "Di", "Roe"));
                run.Seed("matters", Matter("m1", "c1", "Sale"));
                run.Seed("invoices", Invoice("i1", "c1", "m1", "INV-2", new QBLineItem { ItemType = "Fees", Description = "Work", Amount = 100 }));
                run.Seed("payments", Payment("p1", "c1", "m1", "i1", "Check", 60m), Payment("p2", "c1", "m1", "i1", "Credit", 40m));

                var sync = run.Sync();

                Assert.Equal(2, sync.Payments.Count);
                Assert.All(sync.Payments, p => Assert.Equal("Complete", p.SyncStatus));
                var check = sync.Payments.Single(p => p.Context.PaymentId == "p1").Context;
                var credit = sync.Payments.Single(p => p.Context.PaymentId == "p2").Context;
                // The invoice is paid off; its linked transactions are the payment and the credit memo.
                Assert.Equal(check.Id, run.Session.QbFacade.CheckForDupPaymentIfOver(check));
                Assert.Equal(credit.Id, run.Session.QbFacade.CheckForDupPaymentIfOver(credit));
            }
        }
    }
}
