// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Filter for payment method queries.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330141-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IPaymentMethodListFilter : IQBBase
	{
		/// <summary>
		/// Name-based criteria for the filter.
		/// </summary>
		IORNameFilter ORNameFilter
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(8)]
			get;
		}
	}
}
