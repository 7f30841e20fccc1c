// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Request that looks up payment methods.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330145-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IPaymentMethodQuery : IQBBase
	{
		/// <summary>
		/// Choice of lookup by ID or by filter.
		/// </summary>
		IORPaymentMethodListQuery ORPaymentMethodListQuery
		{
			[global::System.Runtime.InteropServices.DispId(5)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
