// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// How a name filter compares text.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330821-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IQBENMatchCriterionType : IBasicPropertyType
	{
		/// <summary>
		/// Takes one of the ENMatchCriterion values.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(ENMatchCriterion val);
	}
}
