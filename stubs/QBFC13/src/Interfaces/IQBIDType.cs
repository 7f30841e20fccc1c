// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Record or transaction ID, passed as a BSTR.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("63F3DC98-5F0C-41F4-9AF4-5BB928729C89")]
	public interface IQBIDType : IBasicPropertyType
	{
		/// <summary>
		/// The ID text must be taken unchanged from an earlier response.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string val);

		/// <summary>
		/// Returns the ID as text; the value is marshalled as a BSTR.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
		[global::System.Runtime.InteropServices.DispId(6)]
		string GetValue();
	}
}
