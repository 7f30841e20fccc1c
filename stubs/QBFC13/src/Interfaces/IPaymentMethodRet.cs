// QuickBooks SDK (QBFC13) interface with the one member 008 reads; implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// A payment method returned by a query.
	/// </summary>
	public interface IPaymentMethodRet : IQBBase
	{
		/// <summary>
		/// The whole name of the payment method; a name query that matches by prefix also returns
		/// longer names.
		/// </summary>
		IQBStringType Name
		{
			[global::System.Runtime.InteropServices.DispId(8)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
