// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Text field, marshalled as a BSTR.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("AB6669C8-5AE2-4EAF-A0E1-060E1422AE8E")]
	public interface IQBStringType : IBasicPropertyType
	{
		/// <summary>
		/// Sets the field text; the accounting package enforces the field's length limit.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string val);

		/// <summary>
		/// Returns the text as a BSTR converted to a string.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
		[global::System.Runtime.InteropServices.DispId(6)]
		string GetValue();
	}
}
