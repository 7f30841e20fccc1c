// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Boolean field value.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("49F6520C-9BA9-48F0-8B0B-F28C451DAEEE")]
	public interface IQBBoolType : IBasicPropertyType
	{
		/// <summary>
		/// Marks the field as set with the given value.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(bool val);

		[global::System.Runtime.InteropServices.DispId(6)]
		bool GetValue();
	}
}
