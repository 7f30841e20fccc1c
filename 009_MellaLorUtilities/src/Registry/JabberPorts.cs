/*
 * Reads chat server port numbers from the 32-bit view of the local machine registry under one
 * fixed key. Every lookup failure becomes a RegkeyNotFound with a localized message, after the
 * failure is logged. C2SPort is the only public entry, and it delegates to GetJabberPort with a
 * fixed value name.
 */
using System;
using Microsoft.Win32;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.Utilities.Registry {
    /// <summary>
    /// GetJabberPort throws this type for any failure, whatever the underlying cause.
    /// </summary>
    public class RegkeyNotFound : Exception {
        public RegkeyNotFound() {}
        public RegkeyNotFound(string message) : base(message) {}
    }

    public static class JabberPorts {
        public static int C2SPort() {
            return GetJabberPort("C2SPort");
        }

        private static int GetJabberPort(string portName) {
            try {
                // Registry32 makes a 64-bit process read the same redirected 32-bit key that a
                // 32-bit process would see.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)) {
                    using (RegistryKey jabberKey = key.OpenSubKey(@"Software\Minerex West\PA\Jabber", false)) {
                        // A value of another type, such as a string or QWORD, fails the unbox and
                        // reaches the InvalidCastException branch. A missing key or a missing
                        // value throws NullReferenceException, which the general branch handles.
                        int jabberPort = (int) jabberKey.GetValue(portName);
                        return jabberPort;
                    }
                }
            } catch (InvalidCastException ex) {
                var ResourceExceptionString =
                    ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.JabberPort.GetJabberPort.ExceptionSpecific");
                // The specific template receives the key path as {0} and the value name as {1}.
                // The general one below also receives the exception message as {2}.
                string overAllErrorMessage = string.Format(ResourceExceptionString, @"Software\Minerex West\PA\Jabber", portName);
                Context.Current.Logger.Error(overAllErrorMessage, ex);
                // The cause is logged but not attached as InnerException.
                throw new RegkeyNotFound(overAllErrorMessage);
            } catch (Exception ex) {
                var ResourceExceptionString =
                    ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.JabberPort.GetJabberPort.ExceptionGeneral");
                string overAllErrorMessage = string.Format(ResourceExceptionString, @"Software\Minerex West\PA\Jabber", portName, ex.Message);
                Context.Current.Logger.Error(overAllErrorMessage, ex);
                throw new RegkeyNotFound(overAllErrorMessage);
            }
        }
    }
}
