// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Account type field, which is set by its text form.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330109-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IQBENAccountTypeType : IBasicPropertyType
	{
		/// <summary>
		/// Text must name a valid account type or the request is rejected.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(7)]
		void SetAsString([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string val);
	}
}
