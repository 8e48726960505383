// Stands in for the parts of an Outlook item: recipients with their address entries, attachments
// kept as files, user properties, and the MAPI properties read through a PropertyAccessor.

namespace OutlookHost
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public class OutlookRecipients : Outlook.Recipients
    {
        private readonly OutlookMailItem item;
        private readonly List<OutlookRecipient> list = new List<OutlookRecipient>();

        internal OutlookRecipients(OutlookMailItem item)
        {
            this.item = item;
        }

        public int Count => list.Count;

        /// <summary>
        /// Only an int position is accepted here. Outlook's Recipients indexer also takes a value
        /// matched against the recipients' names, which this stub rejects with the out-of-bounds
        /// error.
        /// </summary>
        public Outlook.Recipient this[object Index] => Index is int n && n >= 1 && n <= list.Count ? list[n - 1] : throw new COMException("Array index out of bounds.", OutlookApplication.E_FAIL);

        public Outlook.Recipient Add(string Name)
        {
            return Add(Name, Outlook.OlMailRecipientType.olTo);
        }

        /// <summary>
        /// Adds a recipient of the given type, not resolved yet.
        /// </summary>
        public OutlookRecipient Add(string name, Outlook.OlMailRecipientType type)
        {
            var recipient = new OutlookRecipient(this, name, null) { Type = (int)type };
            list.Add(recipient);
            item.Changed(recipient.TypeName);
            return recipient;
        }

        public bool ResolveAll()
        {
            return list.Aggregate(true, (all, r) => r.Resolve() && all);
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }

        internal void Remove(OutlookRecipient recipient)
        {
            if (list.Remove(recipient))
            {
                item.Changed(recipient.TypeName);
            }
        }
    }

    public class OutlookRecipient : Outlook.Recipient
    {
        private readonly OutlookRecipients owner;
        private readonly string text;

        /// <summary>
        /// A recipient as typed (an SMTP address, or "Name &lt;address&gt;"); with a display name
        /// it is resolved at once.
        /// </summary>
        internal OutlookRecipient(OutlookRecipients owner, string text, string displayName)
        {
            this.owner = owner;
            this.text = text ?? string.Empty;
            AddressEntry = new OutlookAddressEntry(displayName ?? this.text, this.text);
            Type = (int)Outlook.OlMailRecipientType.olTo;
            if (displayName != null)
            {
                Resolve();
                ((OutlookAddressEntry)AddressEntry).Name = displayName;
            }
        }

        public string Address => AddressEntry.Address;

        public Outlook.AddressEntry AddressEntry { get; set; }

        public string Name => ((OutlookAddressEntry)AddressEntry).Name;

        /// <summary>
        /// Holds PR_SMTP_ADDRESS once the recipient is resolved.
        /// </summary>
        public Outlook.PropertyAccessor PropertyAccessor => Resolved ? AddressEntry.PropertyAccessor : new OutlookPropertyAccessor();

        public bool Resolved { get; private set; }

        public int Type { get; set; }

        public string TypeName => Type == (int)Outlook.OlMailRecipientType.olCC ? "CC" : Type == (int)Outlook.OlMailRecipientType.olBCC ? "BCC" : "To";

        public void Delete()
        {
            owner?.Remove(this);
        }

        /// <summary>
        /// Resolves an SMTP address; anything else stays unresolved.
        /// </summary>
        public bool Resolve()
        {
            if (!Resolved)
            {
                Match match = Regex.Match(text.Trim(), "^(?:(?<name>[^<]*)<(?<address>[^<>@\\s]+@[^<>@\\s]+)>|(?<address>[^<>@\\s]+@[^<>@\\s]+))$");
                if (match.Success)
                {
                    string address = match.Groups["address"].Value;
                    string name = match.Groups["name"].Value.Trim().Trim('"');
                    AddressEntry = new OutlookAddressEntry(name.Length > 0 ? name : address, address);
                    Resolved = true;
                }
            }
            return Resolved;
        }
    }

    public class OutlookAddressEntry : Outlook.AddressEntry
    {
        public OutlookAddressEntry(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Address { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Fixed to an SMTP entry in this stub. Outlook reports other types, such as an Exchange
        /// user entry, for address entries of other kinds.
        /// </summary>
        public Outlook.OlAddressEntryUserType AddressEntryUserType => Outlook.OlAddressEntryUserType.olSmtpAddressEntry;

        public Outlook.PropertyAccessor PropertyAccessor
        {
            get
            {
                var accessor = new OutlookPropertyAccessor();
                accessor.SetProperty(OutlookPropertyAccessor.PR_SMTP_ADDRESS, Address);
                return accessor;
            }
        }

        public Outlook.ContactItem GetContact()
        {
            return null;
        }

        public Outlook.ExchangeDistributionList GetExchangeDistributionList()
        {
            return null;
        }

        public Outlook.ExchangeUser GetExchangeUser()
        {
            return null;
        }
    }

    public class OutlookPropertyAccessor : Outlook.PropertyAccessor
    {
        public const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
        public const string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
        public const string PR_ATTACH_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x37140003";

        private const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A property the object does not have throws, as in Outlook. A string property reads the
        /// same as PT_STRING8 (...001E) and PT_UNICODE (...001F).
        /// </summary>
        public dynamic GetProperty(string SchemaName)
        {
            if (!values.TryGetValue(Key(SchemaName), out object value))
            {
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", MAPI_E_NOT_FOUND);
            }
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            values[Key(SchemaName)] = Value;
        }

        internal void CopyTo(OutlookPropertyAccessor other)
        {
            foreach (var pair in values)
            {
                other.values[pair.Key] = pair.Value;
            }
        }

        private static string Key(string schemaName)
        {
            return Regex.Replace(schemaName, "001E$", "001F", RegexOptions.IgnoreCase).ToLowerInvariant();
        }
    }

    public class OutlookAttachments : Outlook.Attachments
    {
        private readonly OutlookApplication app;
        private readonly OutlookMailItem item;
        private readonly List<OutlookAttachment> list = new List<OutlookAttachment>();

        internal OutlookAttachments(OutlookApplication app, OutlookMailItem item)
        {
            this.app = app;
            this.item = item;
        }

        public int Count => list.Count;

        public Outlook.Attachment this[object Index]
        {
            get
            {
                int n = Convert.ToInt32(Index);
                return n >= 1 && n <= list.Count ? list[n - 1] : throw new COMException("Array index out of bounds.", OutlookApplication.E_FAIL);
            }
        }

        /// <summary>
        /// Attaches a copy of the file at <paramref name="Source"/>; DisplayName, when given, is the
        /// name shown. Type and Position make no difference here.
        /// </summary>
        public Outlook.Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName)
        {
            // Only a file path works as Source in this stub. Outlook also accepts an Outlook item
            // and attaches it as an embedded item, which here fails as a file that cannot be
            // found.
            string path = Source as string;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new COMException("Cannot find this file. Verify the path and file name are correct.", OutlookApplication.E_FAIL);
            }
            // The add-in builds Windows paths (folder\name); the name follows the last \ or /, as in Outlook.
            string fileName = Path.GetFileName(path.Replace('\\', '/'));
            var attachment = new OutlookAttachment(this, Store(path), fileName, DisplayName is string name && name.Length > 0 ? name : fileName);
            list.Add(attachment);
            item.Touch();
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }

        internal OutlookMailItem Owner => item;

        internal void Remove(OutlookAttachment attachment)
        {
            list.Remove(attachment);
            item.Touch();
        }

        internal void CopyTo(OutlookAttachments other)
        {
            foreach (OutlookAttachment attachment in list)
            {
                var copy = new OutlookAttachment(other, other.Store(attachment.StoredPath), attachment.StoredFileName, attachment.DisplayName) { Saved = true };
                ((OutlookPropertyAccessor)attachment.PropertyAccessor).CopyTo((OutlookPropertyAccessor)copy.PropertyAccessor);
                other.list.Add(copy);
            }
        }

        private string Store(string path)
        {
            string folder = Path.Combine(app.StorageFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string stored = Path.Combine(folder, Path.GetFileName(path));
            File.Copy(path, stored);
            return stored;
        }
    }

    public class OutlookAttachment : Outlook.Attachment
    {
        private readonly OutlookAttachments owner;

        internal OutlookAttachment(OutlookAttachments owner, string storedPath, string fileName, string displayName)
        {
            this.owner = owner;
            StoredPath = storedPath;
            StoredFileName = fileName;
            DisplayName = displayName;
        }

        public string DisplayName { get; set; }

        /// <summary>
        /// Throws on an item with a rich-text (RTF) body, as Outlook does.
        /// </summary>
        public string FileName
        {
            get
            {
                if (owner.Owner.BodyFormat == Outlook.OlBodyFormat.olFormatRichText)
                {
                    throw new COMException("Outlook cannot do this action on this type of attachment.", OutlookApplication.E_FAIL);
                }
                return StoredFileName;
            }
        }

        /// <summary>
        /// An ordinary attachment has neither PR_ATTACH_CONTENT_ID nor PR_ATTACH_FLAGS until they are set.
        /// </summary>
        public Outlook.PropertyAccessor PropertyAccessor { get; } = new OutlookPropertyAccessor();

        public int Size => (int)new FileInfo(StoredPath).Length;

        /// <summary>
        /// The file holding the attachment's content.
        /// </summary>
        public string StoredPath { get; }

        internal string StoredFileName { get; }

        internal bool Saved { get; set; }

        public void Delete()
        {
            owner.Remove(this);
        }

        public void SaveAsFile(string Path)
        {
            try
            {
                File.Copy(StoredPath, Path, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new COMException("Cannot save the attachment. " + e.Message, OutlookApplication.E_FAIL);
            }
        }
    }

    public class OutlookUserProperties : Outlook.UserProperties
    {
        private readonly OutlookMailItem item;
        private readonly List<OutlookUserProperty> list = new List<OutlookUserProperty>();

        internal OutlookUserProperties(OutlookMailItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// AddToFolderFields and DisplayFormat are ignored here, so the field is never added to the
        /// folder's fields as Outlook does by default.
        /// </summary>
        public Outlook.UserProperty Add(string Name, Outlook.OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat)
        {
            if (Find(Name, true) != null)
            {
                throw new COMException("A field with this name already exists.", OutlookApplication.E_FAIL);
            }
            var property = new OutlookUserProperty(this, Name, Type);
            list.Add(property);
            item.Touch();
            return property;
        }

        /// <summary>
        /// The Custom argument is ignored, so every property in the list is searched by name alone.
        /// In Outlook, that argument selects whether custom properties are searched.
        /// </summary>
        public Outlook.UserProperty Find(string Name, [Optional] object Custom)
        {
            return list.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }

        internal OutlookMailItem Owner => item;

        internal void Remove(OutlookUserProperty property)
        {
            list.Remove(property);
            item.Touch();
        }

        internal void CopyTo(OutlookUserProperties other)
        {
            foreach (OutlookUserProperty property in list)
            {
                other.list.Add(new OutlookUserProperty(other, property.Name, property.Type) { Value = property.Value });
            }
        }
    }

    public class OutlookUserProperty : Outlook.UserProperty
    {
        private readonly OutlookUserProperties owner;
        private object value;

        internal OutlookUserProperty(OutlookUserProperties owner, string name, Outlook.OlUserPropertyType type)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            value = type == Outlook.OlUserPropertyType.olText ? string.Empty : type == Outlook.OlUserPropertyType.olDateTime ? new DateTime(4501, 1, 1) : Convert(0);
        }

        public string Name { get; }

        public Outlook.OlUserPropertyType Type { get; }

        /// <summary>
        /// Holds a value of the property's type: text, yes/no, number or date.
        /// </summary>
        public dynamic Value
        {
            get { return value; }
            set
            {
                this.value = Convert((object)value);
                owner.Owner.Touch();
            }
        }

        public void Delete()
        {
            owner.Remove(this);
        }

        private object Convert(object newValue)
        {
            try
            {
                switch (Type)
                {
                    case Outlook.OlUserPropertyType.olText:
                        return System.Convert.ToString(newValue);
                    case Outlook.OlUserPropertyType.olYesNo:
                        return System.Convert.ToBoolean(newValue);
                    case Outlook.OlUserPropertyType.olInteger:
                        return System.Convert.ToInt32(newValue);
                    case Outlook.OlUserPropertyType.olNumber:
                    case Outlook.OlUserPropertyType.olCurrency:
                    case Outlook.OlUserPropertyType.olPercent:
                        return System.Convert.ToDouble(newValue);
                    case Outlook.OlUserPropertyType.olDateTime:
                        return newValue is DateTime ? newValue : System.Convert.ToDateTime(newValue);
                    default:
                        return newValue;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
                throw new COMException("Type mismatch.", unchecked((int)0x80020005));
            }
        }
    }
}
