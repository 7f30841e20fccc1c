// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Type of transaction to delete.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330302-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IQBENTxnDelTypeType : IBasicPropertyType
	{
		/// <summary>
		/// Must match the transaction kind of the ID being deleted.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(ENTxnDelType val);
	}
}
