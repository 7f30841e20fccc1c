// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Date field value.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("07854CBB-01EF-4DF1-A92E-78CEC69FEFE9")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IQBDateType : IBasicPropertyType
	{
		/// <summary>
		/// Takes a DateTime; only the date part is expected to matter.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(global::System.DateTime val);
	}
}
