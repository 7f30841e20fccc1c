// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Interop view of a list of linked transactions; the Guid must match the one in the installed
	/// library or the cast from the COM object fails.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF331037-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface ILinkedTxnList : IQBBase
	{
		/// <summary>
		/// Dispatch ids are fixed by the library's type information, so they must not be
		/// renumbered.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(4)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		ILinkedTxn GetAt(int index);

		/// <summary>
		/// Upper bound for GetAt; an empty list reports zero.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		int Count
		{
			[global::System.Runtime.InteropServices.DispId(5)]
			get;
		}
	}
}
