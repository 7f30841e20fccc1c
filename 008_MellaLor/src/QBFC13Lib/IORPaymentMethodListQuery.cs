namespace QBFC13Lib
{
	/// <summary>
	/// Choice of how payment methods are selected; this exposes the filter branch.
	/// </summary>
	[global::System.Runtime.InteropServices.TypeIdentifier]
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
