/*
 * Builds one IADCWebRequest per kind of call. Generic methods take the item type as T, and the
 * paginated one takes a NextPageInfo and an optional reversals flag.
 */
using MellaLor.QuickBooks.ADC;

namespace MellaLor.QuickBooks
{
    public interface IADCRequestFactory
    {
        IADCWebRequest CreateGetItemsRequest<T>();

        IADCWebRequest CreateGetItemsPaginatedRequest<T>(NextPageInfo npInfo, bool reversals = false);

        IADCWebRequest CreateAuditRequest<T>();

        IADCWebRequest CreateTimeRequest<T>();

        IADCWebRequest CreateTimeRequest();

        IADCWebRequest CreateGetAccountsRequest();

        IADCWebRequest CreateGetLineItemsRequest();

        IADCWebRequest CreateGetLinkStatusRequest();
    }
}
