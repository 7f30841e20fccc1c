/*
 * Remembers payments that already have a QuickBooks Id, so a later reversal can look up the Id of
 * the payment it reverses. The list is created on the first add; null payments and payments with
 * no Id are ignored.
 */
using System.Collections.Generic;

namespace MellaLor.QuickBooks.Models
{
    public class QBPaymentCache
    {
        private List<QBPayment> pmtList;

        public void AddProcessedPayment(QBPayment pmt)
        {
            if (pmt == null)
            {
                return;
            }

            if (pmtList == null)
            {
                pmtList = new List<QBPayment>();
            }

            if (!string.IsNullOrEmpty(pmt.Id))
            {
                pmtList.Add(pmt);
            }
        }

        public string GetQBPaymentIDForReversal(QBPayment reversal)
        {

            if ((pmtList == null) || (reversal == null))
            {
                return string.Empty;
            }

            // Matches the cached payment whose own PaymentId equals the reversal's
            // ReversalPaymentId, and the first match wins. No match, like an empty cache, gives an
            // empty string rather than null.
            QBPayment refPmt = this.pmtList.Find(delegate(QBPayment p) { return p.PaymentId.Equals(reversal.ReversalPaymentId); });
            if (refPmt != null)
            {
                return refPmt.Id;
            }

            return string.Empty;
        }
    }
}
