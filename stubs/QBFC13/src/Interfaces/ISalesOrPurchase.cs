// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Line detail for an item that is sold or bought.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330894-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface ISalesOrPurchase : IQBBase
	{
		/// <summary>
		/// Description text for the line.
		/// </summary>
		IQBStringType Desc
		{
			[global::System.Runtime.InteropServices.DispId(4)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Price chosen through an OR branch.
		/// </summary>
		IORPrice ORPrice
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(5)]
			get;
		}

		/// <summary>
		/// Account that the line posts to; it must already exist.
		/// </summary>
		IQBBaseRef AccountRef
		{
			[global::System.Runtime.InteropServices.DispId(6)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
