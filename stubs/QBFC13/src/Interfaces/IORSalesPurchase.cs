// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Choice of item detail; this exposes the sales-or-purchase form.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330152-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IORSalesPurchase : IQBBase
	{
		/// <summary>
		/// Reading this property selects that form.
		/// </summary>
		ISalesOrPurchase SalesOrPurchase
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(4)]
			get;
		}
	}
}
