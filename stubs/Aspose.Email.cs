// Stand-in for Aspose.Email, which needs a paid licence and is not used here: a small replacement of just the
// members that DOCXMigrator calls. A .msg is read with MsgReader and written with MsgKit, an .eml is written with
// MimeKit, and a message's RTF body is turned into text through RtfPipe. No served package writes the PST format:
// PersonalStorage is a plain stand-in that writes, at the PST's path, a text listing of its folders (with the kind
// of a predefined one) and of each message's subject, date, sender and body text. License.SetLicense always
// refuses: the program runs as the evaluation copy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("No licence can be set: this replacement runs as the evaluation copy.");
        }
    }

    public class SaveOptions
    {
        public static readonly SaveOptions DefaultEml = new SaveOptions();
    }

    public class MailMessage
    {
        private string from = string.Empty;

        internal string BodyRtf;

        public string Subject { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// The sender's address; one that is not an address throws.
        /// </summary>
        public string From
        {
            get { return from; }
            set { from = MailboxAddress.Parse(value).ToString(); }
        }

        public static MailMessage Load(string fileName)
        {
            MapiMessage source = MapiMessage.Load(fileName);
            return new MailMessage { Subject = source.Subject, Date = source.ClientSubmitTime, from = source.SenderEmailAddress, BodyRtf = source.BodyRtf };
        }

        public void Save(string fileName, SaveOptions saveOptions)
        {
            MimeMessage message = new MimeMessage();
            if (from.Length > 0)
                message.From.Add(MailboxAddress.Parse(from));
            message.Date = Date;
            message.Subject = Subject;
            message.Body = new TextPart("plain") { Text = MapiMessage.RtfToText(BodyRtf) };
            message.WriteTo(fileName);
        }
    }
}

namespace Aspose.Email.Mapi
{
    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_SUBMIT = 4
    }

    public class MapiMessage
    {
        private MapiMessageFlags flags;

        public string SenderEmailAddress { get; set; } = string.Empty;

        public string Subject { get; set; }

        public string BodyRtf { get; set; }

        public DateTime ClientSubmitTime { get; set; }

        public void SetMessageFlags(MapiMessageFlags flags)
        {
            this.flags = flags;
        }

        public static MapiMessage Load(string fileName)
        {
            using (MsgReader.Outlook.Storage.Message source = new MsgReader.Outlook.Storage.Message(fileName))
            {
                return new MapiMessage
                {
                    Subject = source.Subject ?? string.Empty,
                    BodyRtf = source.BodyRtf,
                    ClientSubmitTime = source.SentOn.HasValue ? source.SentOn.Value.DateTime : DateTime.MinValue,
                    SenderEmailAddress = source.Sender == null ? string.Empty : source.Sender.Email ?? string.Empty
                };
            }
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return new MapiMessage { Subject = message.Subject, BodyRtf = message.BodyRtf, ClientSubmitTime = message.Date, SenderEmailAddress = message.From };
        }

        /// <summary>
        /// Writes the message as a .msg; one without the submit flag is saved as a draft.
        /// </summary>
        public void Save(string fileName)
        {
            bool draft = (flags & MapiMessageFlags.MSGFLAG_SUBMIT) == 0;
            using (MsgKit.Email email = new MsgKit.Email(new MsgKit.Sender(SenderEmailAddress, SenderEmailAddress), Subject, draft))
            using (FileStream stream = File.Create(fileName))
            {
                email.BodyRtf = BodyRtf;
                email.BodyText = RtfToText(BodyRtf);
                email.SentOn = ClientSubmitTime;
                email.Save(stream);
            }
        }

        internal static string RtfToText(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
                return string.Empty;
            string html = RtfPipe.Rtf.ToHtml(rtf);
            html = Regex.Replace(html, @"</p>|<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty)).Trim();
        }
    }
}

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public enum StandardIpmFolder
    {
        Inbox
    }

    public class FolderInfo
    {
        internal string Name;
        internal StandardIpmFolder? FolderType;
        internal List<FolderInfo> SubFolders = new List<FolderInfo>();
        internal List<MapiMessage> Messages = new List<MapiMessage>();

        internal FolderInfo(string name)
        {
            Name = name;
        }

        public void ChangeDisplayName(string displayName)
        {
            Name = displayName;
        }

        public FolderInfo GetSubFolder(string name)
        {
            return SubFolders.FirstOrDefault(folder => folder.Name == name);
        }

        public FolderInfo AddSubFolder(string name)
        {
            FolderInfo folder = new FolderInfo(name);
            SubFolders.Add(folder);
            return folder;
        }

        /// <summary>
        /// Adds the message; its id is the folder's name and its number in the folder.
        /// </summary>
        public string AddMessage(MapiMessage message)
        {
            Messages.Add(message);
            return Name + "/" + Messages.Count;
        }

        internal void WriteListing(StringBuilder listing, string path)
        {
            listing.Append("Folder: ").Append(path).Append(FolderType.HasValue ? " [" + FolderType + "]" : string.Empty).AppendLine();
            foreach (MapiMessage message in Messages)
            {
                listing.Append("  Message: ").Append(message.Subject).AppendLine();
                listing.Append("    Date: ").Append(message.ClientSubmitTime.ToString("yyyy-MM-dd HH:mm:ss")).AppendLine();
                listing.Append("    Sender: ").Append(message.SenderEmailAddress).AppendLine();
                listing.Append("    Body: ").Append(MapiMessage.RtfToText(message.BodyRtf).Replace("\n", "\n          ")).AppendLine();
            }
            foreach (FolderInfo folder in SubFolders)
                folder.WriteListing(listing, path + "/" + folder.Name);
        }
    }

    public class PersonalStorage : IDisposable
    {
        private readonly string fileName;

        private PersonalStorage(string fileName)
        {
            this.fileName = fileName;
            Store = new FolderInfo(string.Empty);
        }

        public FolderInfo Store { get; private set; }

        public static PersonalStorage Create(string fileName, FileFormatVersion version)
        {
            return new PersonalStorage(fileName);
        }

        /// <summary>
        /// Gives the folder of that name under the store, made where it does not exist yet.
        /// </summary>
        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder defaultFolder)
        {
            FolderInfo folder = Store.GetSubFolder(name) ?? Store.AddSubFolder(name);
            folder.FolderType = defaultFolder;
            return folder;
        }

        public FolderInfo GetPredefinedFolder(StandardIpmFolder defaultFolder)
        {
            return Store.SubFolders.FirstOrDefault(folder => folder.FolderType == defaultFolder);
        }

        /// <summary>
        /// Writes the listing of the store at the PST's path.
        /// </summary>
        public void Dispose()
        {
            StringBuilder listing = new StringBuilder("Personal storage: ").Append(Store.Name).AppendLine();
            foreach (FolderInfo folder in Store.SubFolders)
                folder.WriteListing(listing, folder.Name);
            File.WriteAllText(fileName, listing.ToString(), Encoding.UTF8);
        }
    }
}
