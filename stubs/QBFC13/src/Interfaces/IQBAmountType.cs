// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Money value carried as a double.
	/// </summary>
	[global::System.Runtime.InteropServices.Guid("A32EDA93-C2C7-4457-B01D-D1001F7849E1")]
	[global::System.Runtime.InteropServices.ComImport]
	public interface IQBAmountType : IBasicPropertyType
	{
		/// <summary>
		/// Sends the amount as a double, so fractional cents are subject to binary rounding.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(double val);

		[global::System.Runtime.InteropServices.DispId(6)]
		double GetValue();
	}
}
