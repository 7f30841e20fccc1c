namespace QBFC13Lib
{
	/// <summary>
	/// Responses in request order.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("E324CBA9-DB3A-47A0-8AA5-CA6B898E28F8")]
	[global::System.Runtime.InteropServices.TypeIdentifier]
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
