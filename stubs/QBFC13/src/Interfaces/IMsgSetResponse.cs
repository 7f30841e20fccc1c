// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Result of sending a request set; the Guid differs in form from the request-side interfaces
	/// and must stay as given.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("4F74BE28-06EC-40EB-96CA-2BCE0AB5388D")]
	public interface IMsgSetResponse
	{
		/// <summary>
		/// Attributes that apply to the whole response set rather than to a single response.
		/// </summary>
		IAttributesRsSet Attributes
		{
			[global::System.Runtime.InteropServices.DispId(1)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// One response per appended request, in the order the requests were appended.
		/// </summary>
		IResponseList ResponseList
		{
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			[global::System.Runtime.InteropServices.DispId(2)]
			get;
		}
	}
}
