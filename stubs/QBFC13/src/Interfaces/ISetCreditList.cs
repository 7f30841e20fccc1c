// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Credits applied to one transaction.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF331108-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface ISetCreditList : IQBBase
	{
		/// <summary>
		/// Each call adds one empty credit entry and returns it for filling.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(6)]
		ISetCredit Append();
	}
}
