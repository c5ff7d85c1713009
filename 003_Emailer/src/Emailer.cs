/*
 * Builds an email as plain data in EmailMessage and sends it through SMTP settings held by
 * EmailServer. Send converts each address string to a MailAddress and copies the subject, HTML
 * flag and attachments into a System.Net.Mail MailMessage. It rewrites the body through ParseBody,
 * so a marker such as "@@@tag@@@" becomes a quoted cid reference to the attachment added under
 * that tag, and then hands the message to SmtpClient. Failures are not thrown to the caller: the
 * exception is stored for Error and Send returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace Emailer
{
    public class EmailMessage
    {
        public void AddTo(string ToAddress)
        {
            addressesTo.Add(ToAddress);
        }
        public void AddCC(string CCAddress)
        {
            addressesCC.Add(CCAddress);
        }
        public void AddBcc(string BccAddress)
        {
            addressesBcc.Add(BccAddress);
        }

        public string Body
        {
            get { return body; }
            set { body = value; }
        }
        public bool IsBodyHtml
        {
            get { return bIsHtml; }
            set { bIsHtml = value; }
        }
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }
        public string From
        {
            get { return from; }
            set { from = value; }
        }
        public string FromName
        {
            get { return fromName; }
            set { fromName = value; }
        }
        
        /// <summary>
        /// Each recipient getter returns a fresh array copy, so changing the result does not touch
        /// the message; add recipients through AddTo, AddCC or AddBcc.
        /// </summary>
        public string[] AddressesTo
        {
            get { return addressesTo.ToArray(); }
        }
        public string[] AddressesCC
        {
            get { return addressesCC.ToArray(); }
        }
        public string[] AddressesBcc
        {
            get { return addressesBcc.ToArray(); }
        }

        private List<string> addressesTo = new List<string>();
        private List<string> addressesCC = new List<string>();
        private List<string> addressesBcc = new List<string>();

        /// <summary>
        /// listAttachmentNames holds, at the same index, the tag of each attachment in
        /// listAttachments; ParseBody looks up a tag here and uses that index to read the
        /// attachment.
        /// </summary>
        public List<string> listAttachmentNames = new List<string>();
        public List<Attachment> listAttachments = new List<Attachment>();

        private string from = "";
        private string fromName = "";
        private string body = "";
        private string subject = "";
        private bool bIsHtml = false;
        

        public EmailMessage() { }
        /// <summary>
        /// Sets one To address; more recipients can be added afterwards.
        /// </summary>
        public EmailMessage(string MessageSubject, string MessageBody, string SendToAddress, string SendFromAddress, string SendFromName)
        {
            subject = MessageSubject;
            body = MessageBody;
            AddTo(SendToAddress);
            from = SendFromAddress;
            fromName = SendFromName;
        }

        /// <summary>
        /// AttachmentType is passed as the MIME media type. AttachmentName becomes the file name,
        /// while AttachmentTag is the key that body markers refer to. The stream is read when the
        /// message is sent, so it must still be open and readable then.
        /// </summary>
        public void AddAttachment(System.IO.Stream Attachment, string AttachmentName, string AttachmentType, bool InlineAttachment, string AttachmentTag)
        {
            Attachment mailAttachment = new Attachment(Attachment, AttachmentName, AttachmentType);
            mailAttachment.ContentDisposition.Inline = InlineAttachment;
            mailAttachment.ContentDisposition.FileName = AttachmentName;
            listAttachments.Add(mailAttachment);
            listAttachmentNames.Add(AttachmentTag);
        }
    }

    public class EmailServer
    {
        string host = "";
        int port = 25;
        string username = "";
        string password = "";
        bool enableSsl = false;

        bool bCacheIsEnabled = false;

        List<EmailMessage> listPreviouslySentMessages = new List<EmailMessage>();

        Exception lastError = null;
        

        public EmailServer()
        {
        }
        /// <summary>
        /// This overload and the parameterless one leave SSL and caching off; the longer overloads
        /// set them as well.
        /// </summary>
        public EmailServer(string Host, int Port, string Username, string Password)
        {
            host = Host;
            port = Port;
            username = Username;
            password = Password;
        }
        public EmailServer(string Host, int Port, string Username, string Password, bool IsSSLEnabled)
        {
            host = Host;
            port = Port;
            username = Username;
            password = Password;
            enableSsl = IsSSLEnabled;
        }
        public EmailServer(string Host, int Port, string Username, string Password, bool IsSSLEnabled, bool IsCacheEnabled)
        {
            host = Host;
            port = Port;
            username = Username;
            password = Password;
            enableSsl = IsSSLEnabled;
            bCacheIsEnabled = IsCacheEnabled;
        }
        public string Host
        {
            get { return host; }
            set { host = value; }
        }
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        public bool EnableSsl
        {
            get { return enableSsl; }
            set { enableSsl = value; }
        }
        public string Username
        {
            get { return username; }
            set { username = value; }
        }
        /// <summary>
        /// Write-only, so the stored password cannot be read back through this class.
        /// </summary>
        public string Password
        {
            set { password = value; }
        }
        public EmailMessage[] PreviouslySent
        {
            get { return listPreviouslySentMessages.ToArray(); }
        }

        public bool IsCacheEnabled
        {
            get { return bCacheIsEnabled; }
            set { bCacheIsEnabled = value; }
        }

        public Exception Error
        {
            get { return lastError; }
        }

        /// <summary>
        /// Returns true only when smtp.Send completes. A successful call does not reset Error, so
        /// the return value is the reliable signal and Error may still hold an earlier failure.
        /// </summary>
        public bool Send(EmailMessage Message)
        {
            bool result = false;
            try
            {
                MailMessage message = new MailMessage();
                message.IsBodyHtml = Message.IsBodyHtml;
                message.From = new MailAddress(Message.From, Message.FromName);
                // MailAddress rejects malformed strings with an exception, which ends up in the
                // catch below.
                for (int i = 0; i < Message.AddressesTo.Length; ++i)
                    message.To.Add(new MailAddress(Message.AddressesTo[i]));
                for (int i = 0; i < Message.AddressesCC.Length; ++i)
                    message.CC.Add(new MailAddress(Message.AddressesCC[i]));
                for (int i = 0; i < Message.AddressesBcc.Length; ++i)
                    message.Bcc.Add(new MailAddress(Message.AddressesBcc[i]));
                message.Body = ParseBody(Message.Body, Message);
                message.Subject = Message.Subject;
                for (int i = 0; i < Message.listAttachments.Count; ++i)
                    message.Attachments.Add(Message.listAttachments[i]);

                SmtpClient smtp = new SmtpClient();
                smtp.EnableSsl = enableSsl;
                smtp.Host = host;
                smtp.Port = port;
                // Credentials are always attached, even when username and password are empty.
                smtp.Credentials = new System.Net.NetworkCredential(username, password);


                smtp.Send(message);
                result = true;
            }
            catch (Exception e)
            {
                lastError = e;
                result = false;
            }
            return result;
        }


        private string ParseBody(string Body, EmailMessage Message)
        {
            string result = "";


            string[] bodyChunks = Body.Split(new string[]{"@@@"}, StringSplitOptions.None);

            for (int i = 0; i < bodyChunks.Length; ++i)
            {
                result += bodyChunks[i];

                // The pre-increment moves onto the tag chunk. With one unpaired marker, as in
                // "a@@@b", the trailing text "b" is treated as a tag.
                if (++i >= bodyChunks.Length)
                    break;

                // An unknown tag gives -1, and indexing listAttachments with it throws, which
                // makes Send fail.
                int index = Message.listAttachmentNames.IndexOf(bodyChunks[i]);

                // Single quotes let the reference sit directly as an HTML attribute value.
                result += "'cid:" + Message.listAttachments[index].ContentId + "'";
            }

            return result;
        }
    }
}
