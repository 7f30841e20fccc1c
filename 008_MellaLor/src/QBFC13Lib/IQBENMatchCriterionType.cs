namespace QBFC13Lib
{
	/// <summary>
	/// How a name filter compares text.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("DF330821-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.TypeIdentifier]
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
