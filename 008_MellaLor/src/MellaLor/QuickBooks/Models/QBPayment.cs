using System;

namespace MellaLor.QuickBooks.Models
{
    public class QBPayment
    {
        /// <summary>
        /// Used to uniquely identify the payment before it is processed in QuickBooks.
        /// </summary>
        public string PaymentId { get; set; }

        public string InvoiceId { get; set; }

        /// <summary>
        /// This property is provided as part of the XML response; do not use to uniquely identify the payment.
        /// The QuickBooks ID will change when a payment is saved.
        /// </summary>
        public string MatterId { get; set; }

        /// <summary>
        /// This property is provided as part of the XML response; do not use to uniquely identify the payment.
        /// The QuickBooks ID will change when a payment is saved.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// This property is used for reporting purposes, and as the PaymentId for any reversal of this payment.
        /// </summary>
        public string ReversalPaymentId { get; set; }

        /// <summary>
        /// This property is provided as part of the XML response; do not use to uniquely identify the payment.
        /// The QuickBooks ID will change when a payment is saved.
        /// </summary>
        public string QuickBooksInvoiceId { get; set; }

        /// <summary>
        /// This property is provided as part of the XML response; do not use to uniquely identify the payment.
        /// The QuickBooks ID will change when a payment is saved.
        /// </summary>
        public string JobId { get; set; }
        
        /// <summary>
        /// This property is provided as part of the XML response; do not use to uniquely identify the payment.
        /// The QuickBooks ID will change when a payment is saved.
        /// </summary>
        public string CustomerId { get; set; }
        
        /// <summary>
        /// QuickBooks ID of the payment - will be assigned once the payment has been processed in QuickBooks.
        /// </summary>
        public string Id { get; set; }
        
        public string PaymentForm { get; set; }

        /// <summary>
        /// Always stored in UTC; a value of Unspecified kind is treated as local time when
        /// converted.
        /// </summary>
        private DateTime _paymentDate;
        public DateTime PaymentDate
        {
            get
            {
                return _paymentDate;
            }
            set
            {
                _paymentDate = value.ToUniversalTime();
            }
        }

        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Unlike TotalAmount, these amounts are kept as text.
        /// </summary>
        public string OriginalAmount { get; set; }
        public string RefundAmount { get; set; }
        public string TransactionType { get; set; }
    }
}
