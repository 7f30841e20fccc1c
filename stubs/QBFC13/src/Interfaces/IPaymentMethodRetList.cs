// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Payment methods returned by a query.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF331139-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IPaymentMethodRetList : IQBBase
	{
		/// <summary>
		/// Indexes run from 0 to Count - 1.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(4)]
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		IPaymentMethodRet GetAt(int index);
		/// <summary>
		/// Zero when nothing matched the query.
		/// </summary>
		int Count
		{
			[global::System.Runtime.InteropServices.DispId(5)]
			get;
		}
	}
}
