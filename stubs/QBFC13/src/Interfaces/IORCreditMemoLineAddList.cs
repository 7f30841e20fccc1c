// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Lines added to a credit memo, in the order Append is called.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF331193-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IORCreditMemoLineAddList : IQBBase
	{
		/// <summary>
		/// Each call adds a new empty line and returns it for filling.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(6)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		IORCreditMemoLineAdd Append();
	}
}
