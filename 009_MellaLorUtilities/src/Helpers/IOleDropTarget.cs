/*
 * Imports a COM drag-and-drop target interface under the GUID attribute as an IUnknown-based
 * interface, with enter, over, leave and drop callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MellaLor.Utilities.Helpers
{
    /// <summary>
    /// IOleDropTarget interface.
    /// </summary>
    [ComImport, GuidAttribute( "00000122-0000-0000-C000-000000000046" ),
    InterfaceTypeAttribute( ComInterfaceType.InterfaceIsIUnknown )
    ]
    public interface IOleDropTarget
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT as an int instead of throwing; pdwEffect is
        /// passed by reference so the callee can change the value the caller reads.
        /// </summary>
        [PreserveSig]
        int OleDragEnter( [MarshalAs( UnmanagedType.Interface ), In] Object pDataObj, [MarshalAs( UnmanagedType.U4 ), In]
                     int grfKeyState, [MarshalAs( UnmanagedType.U8 ), In] Int64 pt, [In, Out] ref int pdwEffect );
        /// <summary>
        /// The point travels packed in one unsigned 64-bit value.
        /// </summary>
        [PreserveSig]
        int OleDragOver( [MarshalAs( UnmanagedType.U4 ), In] int grfKeyState, [MarshalAs( UnmanagedType.U8 ), In]
                 Int64 pt, [In, Out] ref int pdwEffect );
        [PreserveSig]
        int OleDragLeave();
        [PreserveSig]
        int OleDrop( [MarshalAs( UnmanagedType.Interface ), In] Object pDataObj, [MarshalAs( UnmanagedType.U4 ), In]
             int grfKeyState, [MarshalAs( UnmanagedType.U8 ), In] Int64 pt, [In, Out] ref int pdwEffect );
    }
}
