// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Holds one credit memo line; reading CreditMemoLineAdd makes it a plain line.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330239-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IORCreditMemoLineAdd : IQBBase
	{
		/// <summary>
		/// Reading this property makes the entry a plain line.
		/// </summary>
		ICreditMemoLineAdd CreditMemoLineAdd
		{
			[global::System.Runtime.InteropServices.DispId(4)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
