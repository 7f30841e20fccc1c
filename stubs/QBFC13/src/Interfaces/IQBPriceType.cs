// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Unit price field.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("40D68DF9-8F78-4D8A-ACFD-FFA98690A3F7")]
	public interface IQBPriceType : IBasicPropertyType
	{
		/// <summary>
		/// Price is a double, so it is subject to binary rounding.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(double val);
	}
}
