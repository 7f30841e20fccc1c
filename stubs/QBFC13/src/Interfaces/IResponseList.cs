// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Responses in request order.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("E324CBA9-DB3A-47A0-8AA5-CA6B898E28F8")]
	public interface IResponseList
	{
		/// <summary>
		/// Use this as the loop bound for GetAt.
		/// </summary>
		int Count
		{
			[global::System.Runtime.InteropServices.DispId(2)]
			get;
		}

		/// <summary>
		/// Index starts at zero.
		/// </summary>
		[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
		[global::System.Runtime.InteropServices.DispId(3)]
		IResponse GetAt(int index);
	}
}
