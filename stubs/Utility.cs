// Stand-ins for the node's utility library: zips built with System.IO.Compression, and mail sent
// with System.Net.Mail to the configured mail server.
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;

namespace Node.Lib.Utility
{
    /// <summary>
    /// Builds zip files in memory.
    /// </summary>
    public class WinZip
    {
        /// <summary>
        /// Returns a zip holding one entry per file name, with the bytes given for it.
        /// </summary>
        public byte[] CreateZip(Hashtable files)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (DictionaryEntry file in files)
                {
                    using (Stream entry = archive.CreateEntry((string)file.Key).Open())
                    {
                        byte[] content = (byte[])file.Value;
                        entry.Write(content, 0, content.Length);
                    }
                }
            }
            return stream.ToArray();
        }
    }

    /// <summary>
    /// One mail message, sent through an SMTP server.
    /// </summary>
    public class Email
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Sender { get; set; }

        public ArrayList ToList { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        /// <summary>
        /// System.Net.Mail attachments.
        /// </summary>
        public ArrayList Attachments { get; set; }

        public void Send()
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient(Host, Port))
            {
                message.From = new MailAddress(Sender);
                foreach (string receiver in ToList)
                {
                    message.To.Add(receiver);
                }
                message.Subject = Subject;
                message.Body = Body;
                foreach (Attachment attachment in Attachments)
                {
                    message.Attachments.Add(attachment);
                }
                if (!string.IsNullOrEmpty(UserName))
                {
                    client.Credentials = new NetworkCredential(UserName, Password);
                }
                client.Send(message);
            }
        }
    }
}
