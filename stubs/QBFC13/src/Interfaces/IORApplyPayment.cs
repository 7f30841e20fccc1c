// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Choice of how a received payment is applied; this exposes the explicit per-transaction list.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330242-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IORApplyPayment : IQBBase
	{
		/// <summary>
		/// Entries appended here tie the payment to specific transactions.
		/// </summary>
		IAppliedToTxnAddList AppliedToTxnAddList
		{
			[global::System.Runtime.InteropServices.DispId(5)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
