// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Reference to a list record by ListID or by FullName.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("80771AA1-3C1B-4288-A52B-123FC735A11A")]
	public interface IQBBaseRef : IQBBase
	{
		/// <summary>
		/// Record ID; takes the place of FullName when set.
		/// </summary>
		IQBIDType ListID
		{
			[global::System.Runtime.InteropServices.DispId(4)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Full name of the record; used when no ListID is given.
		/// </summary>
		IQBStringType FullName
		{
			[global::System.Runtime.InteropServices.DispId(5)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
