/*
 * Three orders for showing the parts of a customer's name.
 */
namespace MellaLor.QuickBooks
{
    public enum CustomerNameDisplayFormat
    {
        PrefixFirstMiddleLastSuffix,
        FirstLast,
        LastFirst
    }
}
