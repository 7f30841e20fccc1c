// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Choice of how payment methods are selected; this exposes the filter branch.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330144-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IORPaymentMethodListQuery : IQBBase
	{
		/// <summary>
		/// Reading this property selects filtering instead of lookup by ID.
		/// </summary>
		IPaymentMethodListFilter PaymentMethodListFilter
		{
			[global::System.Runtime.InteropServices.DispId(6)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
