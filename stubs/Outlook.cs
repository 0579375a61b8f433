// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook). The mail program itself is not
// part of this build: a mail item keeps what it is given (body, format, attachments and their properties)
// and Display shows no window.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem
    }

    public enum OlBodyFormat
    {
        olFormatHTML
    }

    public enum OlAttachmentType
    {
        olByValue
    }

    public class Application
    {
        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        public OlBodyFormat BodyFormat;
        public string HTMLBody;
        public readonly Attachments Attachments = new Attachments();

        public void Display(object Modal)
        {
        }
    }

    public class Attachment
    {
        public string DisplayName;
        public byte[] Content;
        public readonly PropertyAccessor PropertyAccessor = new PropertyAccessor();
    }

    public class PropertyAccessor : Dictionary<string, object>
    {
        public void SetProperty(string SchemaName, object Value)
        {
            this[SchemaName] = Value;
        }
    }

    public class Attachments : List<Attachment>
    {
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            Attachment attachment = new Attachment { DisplayName = (string)DisplayName, Content = File.ReadAllBytes((string)Source) };
            Add(attachment);
            return attachment;
        }
    }
}
