// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Request to create a payment method; only the fields that are set are sent.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF331002-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IPaymentMethodAdd : IQBBase
	{
		/// <summary>
		/// Name of the new method, which later payment requests can use to refer to it.
		/// </summary>
		IQBStringType Name
		{
			[global::System.Runtime.InteropServices.DispId(4)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Whether the new method is active.
		/// </summary>
		IQBBoolType IsActive
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(5)]
			get;
		}

		/// <summary>
		/// Kind of payment, set from the ENPaymentMethodType values.
		/// </summary>
		IQBENPaymentMethodTypeType PaymentMethodType
		{
			[global::System.Runtime.InteropServices.DispId(6)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Element names added here limit which fields come back in the response.
		/// </summary>
		IBSTRList IncludeRetElementList
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(7)]
			get;
		}
	}
}
