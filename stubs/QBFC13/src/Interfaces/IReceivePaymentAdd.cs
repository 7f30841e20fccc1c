// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// This interface declares only five properties, while the SDK's IReceivePaymentAdd also has
	/// others, such as RefNumber and Memo, that cannot be set through this copy.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330745-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IReceivePaymentAdd : IQBBase
	{
		IQBBaseRef CustomerRef
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(4)]
			get;
		}

		IQBDateType TxnDate
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(6)]
			get;
		}

		IQBAmountType TotalAmount
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(8)]
			get;
		}

		IQBBaseRef PaymentMethodRef
		{
			[global::System.Runtime.InteropServices.DispId(10)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		IORApplyPayment ORApplyPayment
		{
			[global::System.Runtime.InteropServices.DispId(15)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
