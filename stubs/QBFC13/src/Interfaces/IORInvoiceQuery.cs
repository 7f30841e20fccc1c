// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Selects invoices; this exposes only lookup by transaction ID.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330223-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IORInvoiceQuery : IQBBase
	{
		/// <summary>
		/// Transaction IDs added here limit the query to those invoices.
		/// </summary>
		IBSTRList TxnIDList
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(4)]
			get;
		}
	}
}
