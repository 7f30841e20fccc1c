/*
 * Declares a COM interop interface for a session, exposing its raw MAPI object and lookups of
 * messages and folders by entry ID.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Redemption
{

    /// <summary>
    /// The Guid plus TypeIdentifier lets the runtime treat this embedded type as equivalent to the
    /// interface with that identity.
    /// </summary>
    [ComImport, Guid("E54C5168-AA8C-405F-9C14-A4037302BD9D")]
    [TypeIdentifier]
    public interface IRDOSession
    {
        object MAPIOBJECT
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.IUnknown)]
            set;
        }



        /// <summary>
        /// Optional arguments marshal as VARIANTs, and ones a C# caller omits arrive as
        /// Type.Missing.
        /// </summary>
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RDOMail GetMessageFromID([In][MarshalAs(UnmanagedType.BStr)] string EntryIDMessage, [In][Optional][MarshalAs(UnmanagedType.Struct)] object EntryIDStore, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Flags);

        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RDOFolder GetFolderFromID([In][MarshalAs(UnmanagedType.BStr)] string EntryIDFolder, [In][Optional][MarshalAs(UnmanagedType.Struct)] object EntryIDStore, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Flags);
    }
}
