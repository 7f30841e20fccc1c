// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Choice of how a list query with class filtering selects records; this exposes the filter
	/// branch.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330156-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IORListQueryWithOwnerIDAndClass : IQBBase
	{
		/// <summary>
		/// Reading this property selects the filter branch.
		/// </summary>
		IListWithClassFilter ListWithClassFilter
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(6)]
			get;
		}
	}
}
