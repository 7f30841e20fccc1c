namespace QBFC13Lib
{
	/// <summary>
	/// Job status as read from a response.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330477-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IQBENJobStatusType : IBasicPropertyType
	{
		/// <summary>
		/// Returns the status as an ENJobStatus value.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(6)]
		ENJobStatus GetValue();
	}
}
