// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier with ComImport makes this a local type-equivalent copy matched by GUID, so
    /// the GUID and member order must stay identical to the registered interface.
    /// </summary>
    [Guid("DF330301-953C-4813-BAEC-F65DDBBFEB5B"), ComImport]
    public interface ITxnDel : IQBBase
    {
        /// <summary>
        /// DispIds start at 4, presumably leaving 1–3 to IQBBase members; renumbering breaks
        /// late-bound calls.
        /// </summary>
        IQBENTxnDelTypeType TxnDelType { [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        IQBIDType TxnID { [DispId(5)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [Guid("DF330303-953C-4813-BAEC-F65DDBBFEB5B"), ComImport]
    public interface ITxnVoid : IQBBase
    {
        IQBENTxnVoidTypeType TxnVoidType { [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        IQBIDType TxnID { [DispId(5)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
