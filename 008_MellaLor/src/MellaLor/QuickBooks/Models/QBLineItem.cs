/*
 * One invoice line: item type, description and amount.
 */
namespace MellaLor.QuickBooks.Models
{
    public class QBLineItem
    {
        public string ItemType { get; set; }

        public string Description { get; set; }

        public double Amount { get; set; }
    }
}
