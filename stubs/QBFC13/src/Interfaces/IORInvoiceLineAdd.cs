// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Holds one invoice line; reading InvoiceLineAdd makes it a plain line.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330208-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IORInvoiceLineAdd : IQBBase
	{
		/// <summary>
		/// Reading this property makes the entry a plain line.
		/// </summary>
		IInvoiceLineAdd InvoiceLineAdd
		{
			[global::System.Runtime.InteropServices.DispId(4)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
