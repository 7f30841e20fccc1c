// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// This interface declares only ClearRequests and sixteen Append...Rq methods, while the SDK's
	/// IMsgSetRequest also has members such as Attributes and ToXMLString and many more Append...Rq
	/// methods, so none of those can be called through this copy.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("5E7E44AA-5357-49C8-8446-210C88414161")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IMsgSetRequest
	{
		[global::System.Runtime.InteropServices.DispId(2)]
		void ClearRequests();

		[global::System.Runtime.InteropServices.DispId(11)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		IReceivePaymentAdd AppendReceivePaymentAddRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(37)]
		IItemServiceQuery AppendItemServiceQueryRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(68)]
		IInvoiceAdd AppendInvoiceAddRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(73)]
		IItemServiceAdd AppendItemServiceAddRq();

		[global::System.Runtime.InteropServices.DispId(79)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		IAccountQuery AppendAccountQueryRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(87)]
		IInvoiceQuery AppendInvoiceQueryRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(101)]
		IPaymentMethodAdd AppendPaymentMethodAddRq();

		[global::System.Runtime.InteropServices.DispId(127)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		ICustomerQuery AppendCustomerQueryRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(135)]
		IAccountAdd AppendAccountAddRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(166)]
		IPaymentMethodQuery AppendPaymentMethodQueryRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(167)]
		ITxnDel AppendTxnDelRq();

		[global::System.Runtime.InteropServices.DispId(182)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		ITxnVoid AppendTxnVoidRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(184)]
		ICreditMemoAdd AppendCreditMemoAddRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(188)]
		ICustomerMod AppendCustomerModRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(189)]
		ICustomerAdd AppendCustomerAddRq();

		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(216)]
		IHostQuery AppendHostQueryRq();
	}
}
