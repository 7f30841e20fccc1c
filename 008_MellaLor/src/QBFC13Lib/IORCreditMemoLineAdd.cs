namespace QBFC13Lib
{
	/// <summary>
	/// Holds one credit memo line; reading CreditMemoLineAdd makes it a plain line.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330239-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.TypeIdentifier]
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
