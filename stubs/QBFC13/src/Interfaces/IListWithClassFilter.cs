// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// List filter whose name criteria are reached through ORNameFilter.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330155-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IListWithClassFilter : IQBBase
	{
		/// <summary>
		/// The returned object is a live child of the request, so setting values on it changes the
		/// request itself.
		/// </summary>
		IORNameFilter ORNameFilter
		{
			[global::System.Runtime.InteropServices.DispId(8)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
