// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Name criterion for a list query, used together with MatchCriterion.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330820-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface INameFilter : IQBBase
	{
		/// <summary>
		/// Says how Name is compared with stored names; set it together with Name.
		/// </summary>
		IQBENMatchCriterionType MatchCriterion
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(4)]
			get;
		}

		/// <summary>
		/// Text that MatchCriterion compares against.
		/// </summary>
		IQBStringType Name
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(5)]
			get;
		}
	}
}
