// Stand-in for SendFileTo.MAPI, which no registry serves: it hands a mail with the files attached to the
// system's mail program through Simple MAPI (MAPISendMail in mapi32.dll), which shows its mail window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SendFileTo
{
    public class MAPI
    {
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;

        private readonly List<string> attachments = new List<string>();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position = -1;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        public void AddAttachment(string strAttachmentFileName)
        {
            attachments.Add(strAttachmentFileName);
        }

        /// <summary>
        /// Opens the mail program's window with the subject, body and attachments; returns MAPI's result code.
        /// </summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            MapiMessage message = new MapiMessage { subject = strSubject, noteText = strBody, fileCount = attachments.Count };
            message.files = Marshal.AllocHGlobal(size * attachments.Count);
            int written = 0;
            try
            {
                for (; written < attachments.Count; written++)
                {
                    MapiFileDesc file = new MapiFileDesc { path = attachments[written], name = Path.GetFileName(attachments[written]) };
                    Marshal.StructureToPtr(file, message.files + written * size, false);
                }
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                for (int i = 0; i < written; i++)
                {
                    Marshal.DestroyStructure(message.files + i * size, typeof(MapiFileDesc));
                }
                Marshal.FreeHGlobal(message.files);
            }
        }
    }
}
