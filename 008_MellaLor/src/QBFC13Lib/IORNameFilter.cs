namespace QBFC13Lib
{
	/// <summary>
	/// Wraps the name filter as one branch of a choice.
	/// </summary>
	[global::System.Runtime.InteropServices.TypeIdentifier]
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330105-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IORNameFilter : IQBBase
	{
		/// <summary>
		/// Reading this property selects name filtering.
		/// </summary>
		INameFilter NameFilter
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(4)]
			get;
		}
	}
}
