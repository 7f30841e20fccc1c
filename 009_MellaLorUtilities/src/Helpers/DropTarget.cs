using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MellaLor.Utilities.Helpers
{
    /// <summary>
    /// Drag and Drop from the off-app can be received by implementing IOleDropTarget
    /// instead of deriving from Control class
    /// </summary>
    public class DropTarget : IOleDropTarget
    {
        /// <summary>
        /// Handler signature for the DropAttachments event.
        /// </summary>
        public delegate void DropTargetHandler(object sender, DropTargetEventArgs e);

        private IDataObject _dataObject;
        private IntPtr _ownerHandle = IntPtr.Zero;

        /// <summary>
        /// Notify OLE of our willingness to accept DragDrop.
        /// </summary>
        /// <param name="hwnd">A handle to the window being dropped on.</param>
        /// <param name="target">The IOleDropTarget interface to regist  </param>
        /// <returns>An OLE return code.</returns>
        [DllImport("Ole32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget target);

        /// <summary>
        /// Revoke the willingness to accept DragDrop.
        /// </summary>
        /// <param name="hwnd">The handle of the window to revoke.</param>
        /// <returns>An OLE return code.</returns>
        [DllImport("Ole32.dll")]
        private static extern int RevokeDragDrop(IntPtr hwnd);

        public event DropTargetHandler DropAttachments;

        /// <summary>
        /// Registration only happens on an STA thread with a non-zero handle; otherwise the object
        /// receives no drops.
        /// </summary>
        public DropTarget(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                this._ownerHandle = handle;
                if (Application.OleRequired() == ApartmentState.STA)
                {
                    // Revoking first clears any existing registration on the window, since
                    // RegisterDragDrop fails when one is already present.
                    RevokeDragDrop(this._ownerHandle);
                    RegisterDragDrop(this._ownerHandle, this);
                }
            }
        }

        /// <summary>
        /// Release IDataObject Object
        /// </summary>
        private void ReleaseDataObject()
        {
            try
            {
                if (_dataObject != null)
                {
                    // When DataObject is object by IDataObject which is returned by IOleDropTarget.OleDrop,
                    // it's not ok to release it by just "Marshal.ReleaseComObject()" directly.
                    if (Marshal.IsComObject(_dataObject))
                    {
                        Marshal.ReleaseComObject(_dataObject);
                    }
                    else
                    {
                        // Wrapped data objects hold the COM object two levels down in private
                        // innerData fields, read here by reflection.
                        BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField;
                        object innerData = _dataObject.GetType().InvokeMember("innerData", bindingFlags, null, _dataObject, null);
                        object innerDataOfinnerData = innerData.GetType().InvokeMember("innerData", bindingFlags, null, innerData, null);
                        if (innerDataOfinnerData != null && Marshal.IsComObject(innerDataOfinnerData))
                        {
                            Marshal.ReleaseComObject(innerDataOfinnerData);
                        }
                    }

                    // Cleared even if nothing was released, so the next drop starts from a fresh
                    // object.
                    _dataObject = null;
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Get IDataObject Managed
        /// 
        /// Actually this is a workaround Method for getting IDataObject Object which contains the correct NSEInternalDrop Data
        /// Actually:
        /// .NET 1.1( Visual Studio 2003 ): Ok.
        /// .NET 2.0( Visual Studio 2005 ): We need this workaround Method for Outlook and Windows Explore Drag&Drop on VISTA and WIN7.
        ///                                 But there is another issue: DataObject.GetDataPresent() and DataObject.GetFormats() fail on .NET 3.0,
        ///                                 This issue has been fixed: http://connect.microsoft.com/VisualStudio/feedback/details/125179/datobject-getdatapresent-and-datobject-getformats-fail
        ///                                 but it's only Applied to .NET4.0.
        /// </summary>
        /// <param name="pDataObj">DataObject Object Passed by IOleDropTarget.OleDrop.</param>
        /// <returns>DataObject Object which could contains the correct NSEInternalDrop Data.</returns>
        private IDataObject GetDataObject(object pDataObj)
        {
            // Returns null when the object supports neither interface; Drop then logs a warning.
            IDataObject iDataObj = null;

            // .NET 1.1, .NET 2.0, .NET 3.5 and .NET 4.0 support IDataObject
            if (pDataObj is IDataObject)
            {
                iDataObj = ((IDataObject)pDataObj);
            }
                // .NET 2.0 and .NET 3.5 support System.Runtime.InteropServices.ComTypes.IDataObject
            else if (pDataObj is System.Runtime.InteropServices.ComTypes.IDataObject)
            {
                iDataObj = new DataObject(pDataObj);
            }

            return iDataObj;
        }

        #region IOleDropTarget Member

        /// <summary>
        /// Enter, over and leave accept everything and leave the effect unchanged; filtering
        /// happens only on drop.
        /// </summary>
        int IOleDropTarget.OleDragEnter(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
        {
            return 0;
        }

        int IOleDropTarget.OleDragOver(int grfKeyState, long pt, ref int pdwEffect)
        {
            return 0;
        }

        int IOleDropTarget.OleDragLeave()
        {
            return 0;
        }

        /// <summary>
        /// Returns the effect value as the HRESULT; 1 after a handled drop, otherwise whatever the
        /// caller passed in.
        /// </summary>
        int IOleDropTarget.OleDrop(object pDataObj, int grfKeyState, long pt, ref int pdwEffect)
        {
            if (pDataObj != null)
            {
                // Releases any object left from an earlier drop before taking the new one.
                ReleaseDataObject();
                _dataObject = GetDataObject(pDataObj);
                pdwEffect = this.Drop();
            }

            // The data object is released after every drop, so it never outlives this call.
            ReleaseDataObject();

            return pdwEffect;
        }

        /// <summary>
        /// This is nativecall DropTarget.Drop, it is autorecalled by OleDrop method
        /// </summary>
        /// <returns>int</returns>
        private int Drop()
        {
            try
            {
                if (_dataObject != null && _dataObject != null)
                {
                    // NSEInternalDrop for In-Application Inner Drag & Drop
                    object fileGroupDescriptor = _dataObject.GetData("NSEInternalDrop");

                    // Only in-application drops carry a Dictionary of path to size; other formats
                    // fall through and return 0.
                    if (fileGroupDescriptor is Dictionary<string, long>)
                    {
                        // Throws NullReferenceException with no subscribers; that is caught below
                        // and logged, and 0 is returned.
                        DropAttachments(this, new DropTargetEventArgs((Dictionary<string, long>)fileGroupDescriptor)); 
                        return 1;
                    }
                }
                else
                {
                    Context.Current.Logger.Warn("Wrong DataObj");
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error(ex);
            }

            return 0;
        }
        #endregion

        /// <summary>
        /// Revokes registration only if the constructor received a handle; otherwise nothing was
        /// registered.
        /// </summary>
        public void Dispose()
        {
            if (_ownerHandle != IntPtr.Zero)
            {
                RevokeDragDrop(_ownerHandle);
                ReleaseDataObject();
            }
        }
    }

    public class DropTargetEventArgs : EventArgs
    {
        public readonly Dictionary<string, long> FilesWithSizes;

        /// <summary>
        /// Keeps only entries that are files; a null dictionary throws here.
        /// </summary>
        public DropTargetEventArgs(Dictionary<string, long> filesWithSizes)
        {
            // Filter out the folders.
            FilesWithSizes = filesWithSizes.Where(x => WindowsOSHelper.GetIOType(x.Key) == IOTypes.File)
                                           .ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
