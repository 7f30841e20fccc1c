// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Job status as read from a response.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330477-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IQBENJobStatusType : IBasicPropertyType
	{
		/// <summary>
		/// Returns the status as an ENJobStatus value.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(6)]
		ENJobStatus GetValue();
	}
}
