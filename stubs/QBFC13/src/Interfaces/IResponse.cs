// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Outcome of one request in the set.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("E6B8B892-9537-4FEB-A75E-1B0C9095A7BE")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IResponse
	{
		/// <summary>
		/// Zero means success; any other code is a warning or an error, given with StatusSeverity.
		/// </summary>
		int StatusCode
		{
			[global::System.Runtime.InteropServices.DispId(1)]
			get;
		}

		/// <summary>
		/// Severity as text; read it together with StatusCode.
		/// </summary>
		string StatusSeverity
		{
			[global::System.Runtime.InteropServices.DispId(2)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Readable reason text.
		/// </summary>
		string StatusMessage
		{
			[global::System.Runtime.InteropServices.DispId(3)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Returned record; cast it to the Ret type that matches Type, and it may be null on error.
		/// </summary>
		IQBBase Detail
		{
			[global::System.Runtime.InteropServices.DispId(4)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Identifies which request kind this response answers.
		/// </summary>
		IResponseType Type
		{
			[global::System.Runtime.InteropServices.DispId(5)]
			[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
			get;
		}
	}
}
