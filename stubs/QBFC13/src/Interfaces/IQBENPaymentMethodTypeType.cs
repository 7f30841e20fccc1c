// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
	/// <summary>
	/// Payment method kind field.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330142-953C-4813-BAEC-F65DDBBFEB5B")]
	public interface IQBENPaymentMethodTypeType : IBasicPropertyType
	{
		/// <summary>
		/// Takes one of the ENPaymentMethodType values.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(ENPaymentMethodType val);
	}
}
