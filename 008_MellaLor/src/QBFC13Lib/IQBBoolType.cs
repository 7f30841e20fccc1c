namespace QBFC13Lib
{
	/// <summary>
	/// Boolean field value.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("49F6520C-9BA9-48F0-8B0B-F28C451DAEEE")]
	[global::System.Runtime.InteropServices.TypeIdentifier]
	public interface IQBBoolType : IBasicPropertyType
	{
		/// <summary>
		/// Marks the field as set with the given value.
		/// </summary>
		[global::System.Runtime.InteropServices.DispId(5)]
		void SetValue(bool val);

		[global::System.Runtime.InteropServices.DispId(6)]
		bool GetValue();
	}
}
