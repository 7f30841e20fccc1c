using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MellaLor.QuickBooks.ADC;
using MellaLor.QuickBooks.Conflicts;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Models;
using MellaLor.QuickBooks.Workflow;
using Xunit;
using static MellaLor.QuickBooks.Tests.SyncWorkflowTests;

namespace MellaLor.QuickBooks.Tests
{
    /// <summary>
    /// The rules of the sync: conflicts resolved through the conflicts dialog, QuickBooks' length
    /// limits, records QuickBooks no longer has, payments already in QuickBooks and a lost
    /// connection to QuickBooks.
    /// </summary>
    [Collection("QuickBooks")]
    public class SyncRuleTests
    {
        private readonly QuickBooksFixture _fixture;

        public SyncRuleTests(QuickBooksFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void NameConflict_DialogMergesWithTheExistingCustomer()
        {
            using (var run = _fixture.NewRun())
            {
                // The company file already has a customer "Sample Client".
                var existing = run.Session.QbFacade.GetCustomersByName("Sample Client");
                run.Seed("clients", new QBCustomer { Id = "c1", Name = "Sample Client", CompanyName = "Sample Client", Email = "office@sample.example" });
                var mergeOffered = false;
                _fixture.DialogHandler = dialog =>
                {
                    var merge = QuickBooksFixture.Find<RadioButton>(dialog, "radioButtonMergeContacts");
                    mergeOffered = dialog.ErrorType == ErrorCodes.NameIsNotUnique && merge.Enabled && merge.Checked;
                    QuickBooksFixture.Find<Button>(dialog, "buttonSaveCont").PerformClick();
                    return true;
                };

                var sync = run.Sync();

                Assert.True(mergeOffered);
                Assert.True(_fixture.UiEnabled);

                var client = Assert.Single(sync.Clients);
                Assert.Equal("Complete", client.SyncStatus);
                Assert.Equal("Link and Merge", client.ResolutionType);
                Assert.Equal(((int)ErrorCodes.NameIsNotUnique).ToString(), client.ConflictErrorCode);
                Assert.Equal(existing.QuickBookId, client.Context.QuickBookId);
                Assert.Equal("office@sample.example", run.Session.QbFacade.GetCustomersByName("Sample Client").Email);
            }
        }

        [Fact]
        public void TooLongName_GivesMaxLengthExceeded_AndTheDialogsShorterNameIsUsed()
        {
            using (var run = _fixture.NewRun())
            {
                var longName = "Consolidated Widget Manufacturers of the Greater Midwest";
                run.Seed("clients", new QBCustomer { Id = "c1", CompanyName = longName });
                var shown = (ErrorCodes)0;
                _fixture.DialogHandler = dialog =>
                {
                    shown = dialog.ErrorType;
                    QuickBooksFixture.Find<TextBox>(dialog, "textBoxLongField").Text = "Consolidated Widget Midwest";
                    QuickBooksFixture.Find<Button>(dialog, "buttonSaveCont").PerformClick();
                    return true;
                };

                var sync = run.Sync();

                Assert.Equal(ErrorCodes.StringTooLong, shown);

                var client = Assert.Single(sync.Clients);
                Assert.Equal(((int)ErrorCodes.StringTooLong).ToString(), client.ConflictErrorCode);
                Assert.Equal("Name", client.FieldName);
                Assert.Equal(41, client.FieldLimit);
                Assert.Equal("Complete", client.SyncStatus);
                Assert.NotNull(run.Session.QbFacade.GetCustomersByName("Consolidated Widget Midwest"));
                Assert.Throws<MaxLengthExceeded>(() => run.Session.QbFacade.AddCustomer(new QBCustomer { CompanyName = longName }));
            }
        }

        [Fact]
        public void NotFound_IsNoDetailToTheFacade()
        {
            using (var run = _fixture.NewRun())
            {
                var facade = run.Session.QbFacade;

                Assert.Null(facade.GetCustomersByName("Nobody At All"));
                Assert.Null(facade.GetCustomerByID("80009999-1"));
                Assert.False(facade.InvoiceExists(null, null, "9999-1"));
                Assert.Throws<QBException>(() => facade.InvoiceAccount("9999-1"));
                Assert.Throws<ObjectNotFound>(() => facade.UpdateCustomer(new QBCustomer { QuickBookId = "80009999-1", Name = "Nobody" }));
                // A vendor's name is taken, but no customer has it.
                Assert.Null(facade.GetCustomersByName("Paper Supplies"));
                Assert.Throws<NameExistsException>(() => facade.AddCustomer(new QBCustomer { Name = "Paper Supplies", CompanyName = "Paper Supplies" }));
            }
        }

        [Fact]
        public void PaymentAlreadyInQuickBooks_IsLinkedInsteadOfAddedAgain()
        {
            using (var run = _fixture.NewRun())
            {
                run.Seed("clients", Person("c1", "Ed", "Fox"));
                run.Seed("matters", Matter("m1", "c1", "Claim"));
                run.Seed("invoices", Invoice("i1", "c1", "m1", "INV-3", new QBLineItem { ItemType = "Fees", Description = "Work", Amount = 75 }));
                run.Seed("payments", Payment("p1", "c1", "m1", "i1", "Cash", 75m));
                var first = run.Sync().Payments.Single().Context;

                // The same payment comes again under another id: the invoice is paid, so QuickBooks
                // refuses it and the payment already linked to the invoice is taken.
                run.Seed("payments", Payment("p2", "c1", "m1", "i1", "Cash", 75m));
                var again = Assert.Single(run.Sync().Payments);

                Assert.Equal("Complete", again.SyncStatus);
                Assert.Equal(first.Id, again.Context.Id);
            }
        }

        [Fact]
        public void ReversedPayment_IsDeletedFromQuickBooks()
        {
            using (var run = _fixture.NewRun())
            {
                run.Seed("clients", Person("c1", "Gil", "Hay"));
                run.Seed("matters", Matter("m1", "c1", "Lease"));
                run.Seed("invoices", Invoice("i1", "c1", "m1", "INV-4", new QBLineItem { ItemType = "Fees", Description = "Work", Amount = 50 }));
                run.Seed("payments", Payment("p1", "c1", "m1", "i1", "Check", 50m));
                var paid = run.Sync().Payments.Single().Context;
                Assert.Equal(paid.Id, run.Session.QbFacade.CheckForDupPaymentIfOver(paid));

                var reversal = SyncRun.ToXml(new QBPayment { PaymentId = "r1", ReversalPaymentId = "p1", ClientId = "c1", MatterId = "m1", InvoiceId = "i1", PaymentForm = "Check", TotalAmount = 50m, TransactionType = "ReversalPayment" });
                reversal.SetAttributeValue("reversal", "true");
                run.Seed("payments", reversal);
                var reversed = Assert.Single(run.Sync().Payments);

                Assert.Equal("Complete", reversed.SyncStatus);
                Assert.Equal(paid.Id, reversed.Context.Id);
                // Nothing is linked to the invoice any more.
                Assert.Equal(string.Empty, run.Session.QbFacade.CheckForDupPaymentIfOver(paid));
            }
        }

        [Fact]
        public void PaymentMethodThatOnlyBeginsAnotherName_IsAdded_AndThePaymentTakesIt()
        {
            using (var run = _fixture.NewRun())
            {
                // The company file has "WireTransfers", but no "WireTransfer".
                run.Session.QbFacade.CreatePaymentType("WireTransfers");
                run.Seed("clients", Person("c1", "Ivy", "Kim"));
                run.Seed("matters", Matter("m1", "c1", "Trust"));
                run.Seed("invoices", Invoice("i1", "c1", "m1", "INV-5", new QBLineItem { ItemType = "Fees", Description = "Work", Amount = 30 }));
                run.Seed("payments", Payment("p1", "c1", "m1", "i1", "WireTransfer", 30m));

                var payment = Assert.Single(run.Sync().Payments);

                Assert.Equal("Complete", payment.SyncStatus);
            }
        }

        [Fact]
        public void LineItemTypeThatOnlyBeginsAnItemsName_GetsAnItemOfItsOwn()
        {
            using (var run = _fixture.NewRun())
            {
                // The company file has a service item "Fees Flat", but no "Fees".
                var facade = run.Session.QbFacade;
                facade.CreateAccount(new AccountType { AccountTypeName = "Income", Name = "Services" });
                var flatFees = facade.CreateLineItem(new ADCItemType { Name = "Fees Flat" });
                run.Seed("clients", Person("c1", "Jo", "Lin"));
                run.Seed("matters", Matter("m1", "c1", "Will"));
                run.Seed("invoices", Invoice("i1", "c1", "m1", "INV-6", new QBLineItem { ItemType = "Fees", Description = "Work", Amount = 80 }));

                Assert.Equal("Complete", run.Sync().Invoices.Single().SyncStatus);

                var fees = run.Context.LineItemTypes.First(t => t.Name == "Fees");
                Assert.False(string.IsNullOrEmpty(fees.ItemId));
                Assert.NotEqual(flatFees, fees.ItemId);
            }
        }

        [Fact]
        public void WebServiceNotReachable_StartGivesTheSessionError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var adc = new ADCAdminSession("http://127.0.0.1:" + port, _fixture.Logger);

            var error = Assert.Throws<ADCAdminException>(() => adc.Start("token-unreachable"));

            Assert.StartsWith("Unable to communicate", error.Message);
        }

        [Fact]
        public void LostConnection_RecoversTheUnansweredRequestOnReconnect()
        {
            using (var run = _fixture.NewRun())
            {
                Assert.NotNull(run.Session.QbFacade.AddCustomer(new QBCustomer { Name = "Before", CompanyName = "Before" }));

                // QuickBooks closes the company file while the sync still holds its session.
                QuickBooksStandIn.Host.CloseCompany(run.CompanyFile);
                Assert.Throws<COMException>(() => run.Session.QbFacade.AddCustomer(new QBCustomer { Name = "During", CompanyName = "During" }));

                run.Session.CloseQBSession();
                Assert.True(run.Session.LoadQBSession(run.CompanyFile));

                // Error recovery sent the lost request again when the session was reopened, and the
                // facade works on the new connection.
                Assert.NotNull(run.Session.QbFacade.GetCustomersByName("During"));
                Assert.NotNull(run.Session.QbFacade.GetCustomersByName("Before"));
            }
        }
    }
}
