// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Choice of how accounts are selected in a query; this exposes only the filter branch.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330111-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IORAccountListQuery : IQBBase
	{
		/// <summary>
		/// Reading this property selects the filter branch of the choice.
		/// </summary>
		IAccountListFilter AccountListFilter
		{
			[global::System.Runtime.InteropServices.DispId(6)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
