namespace QBFC13Lib
{
	/// <summary>
	/// Payment method kind field.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("DF330142-953C-4813-BAEC-F65DDBBFEB5B")]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IQBENPaymentMethodTypeType : IBasicPropertyType
	{
		/// <summary>
		/// Takes one of the ENPaymentMethodType values.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(ENPaymentMethodType val);
	}
}
