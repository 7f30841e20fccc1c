// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Response kind code.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("915C8D78-5147-4E82-8FB3-CBAC0FA43474")]
	public interface IResponseType : IObjectType
	{
		/// <summary>
		/// Returns a short code that identifies the response kind.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(1)]
		short GetValue();
	}
}
