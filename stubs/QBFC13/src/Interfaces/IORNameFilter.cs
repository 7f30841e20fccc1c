// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Wraps the name filter as one branch of a choice.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330105-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IORNameFilter : IQBBase
	{
		/// <summary>
		/// Reading this property selects name filtering.
		/// </summary>
		INameFilter NameFilter
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(4)]
			get;
		}
	}
}
