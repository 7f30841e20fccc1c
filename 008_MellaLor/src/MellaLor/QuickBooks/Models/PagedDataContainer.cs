/*
 * Pairs one page of deserialized items with what is needed to fetch the next page.
 */
using MellaLor.QuickBooks.ADC;

namespace MellaLor.QuickBooks.Models
{
    public class PagedDataContainer<T> where T : class
    {
        public NextPageInfo NextPage;
        public SerializeableContainer<T> Data;
    }
}
