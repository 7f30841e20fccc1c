// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Selects customers either by ListID or by FullName.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330120-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IORCustomerListQuery : IQBBase
	{
		/// <summary>
		/// Returns the ListID branch; strings added here select customers by ID.
		/// </summary>
		IBSTRList ListIDList
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(4)]
			get;
		}

		/// <summary>
		/// Returns the FullName branch; strings added here match customers by their full names.
		/// </summary>
		IBSTRList FullNameList
		{
			[global::System.Runtime.InteropServices.DispId(5)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
