namespace QBFC13Lib
{
	/// <summary>
	/// Type of transaction to void.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330304-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IQBENTxnVoidTypeType : IBasicPropertyType
	{
		/// <summary>
		/// Must match the transaction kind of the ID being voided.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(ENTxnVoidType val);
	}
}
