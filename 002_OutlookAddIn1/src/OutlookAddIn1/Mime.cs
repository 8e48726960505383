/*
 * Detects a file's MIME type from its content: up to the first 256 bytes are read and handed to
 * the urlmon FindMimeFromData function, with no URL and no proposed type. A missing file throws
 * FileNotFoundException. Any exception from the native call or the string marshalling is logged
 * and turned into "unknown/unknown".
 */
using OutlookAddIn1.Utilities;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OutlookAddIn1 {
    internal class Mime {
        [DllImport ("urlmon.dll", CharSet=CharSet.Auto)]
        private extern static UInt32 FindMimeFromData (
            UInt32 pBC,
            [MarshalAs (UnmanagedType.LPStr)] string pwzUrl,
            [MarshalAs (UnmanagedType.LPArray)] byte[] pBuffer,
            UInt32 cbSize,
            [MarshalAs (UnmanagedType.LPStr)] string pwzMimeProposed,
            UInt32 dwMimeFlags, out IntPtr ppwzMimeOut, UInt32 dwReserverd);

        public static string GetMimeFromFile (string filename) {
            EventLogger.LogDebug ("Trying to find Mime for file: " + filename, "");
            if (!File.Exists (filename))
                throw new FileNotFoundException (filename + " not found");

            // The buffer is always 256 bytes, and all of it is passed on. A 100-byte file
            // therefore sends its 100 bytes followed by 156 zero bytes.
            byte[] buffer = new byte[256];
            // Read only, and shared, so a read-only file or one open in another program is read too.
            using (FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                if (fs.Length >= 256)
                    fs.Read (buffer, 0, 256);
                else
                    fs.Read (buffer, 0, (int) fs.Length);
            }
            try {
                IntPtr mimetype;
                FindMimeFromData (0, null, buffer, 256, null, 0, out mimetype, 0);
                // The native string is copied into a managed string before the COM-allocated
                // memory is freed on the next line, so the returned value stays valid after the
                // free.
                string mime = Marshal.PtrToStringUni (mimetype);
                Marshal.FreeCoTaskMem (mimetype);
                EventLogger.LogDebug ("Got mime for file: " + filename + ". Mime is: " + mime);
                return mime;
            } catch (Exception e) {
                EventLogger.LogError (e.StackTrace + e.Message);
                return "unknown/unknown";
            }
        }
    }
}
