// Stand-in for iTextSharp 5's PdfReader (not served here): only the members this program calls,
// handing the PDF work on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharp.Pdf;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal PdfDocument Document;

        public PdfReader(Stream inputStream) : this(inputStream, null)
        {
        }

        public PdfReader(Stream inputStream, byte[] password)
        {
            // The caller disposes the stream right after, so it is read whole here.
            MemoryStream ms = new MemoryStream();
            inputStream.CopyTo(ms);
            ms.Position = 0;
            string sPassword = password == null ? null : Encoding.Default.GetString(password);
            // PDFsharp asks the provider only for an encrypted file. A missing or wrong password, or
            // a user password where the owner one is needed to modify the file, makes it abort and
            // Open return null.
            bool encrypted = false;
            Document = PdfSharp.Pdf.IO.PdfReader.Open(ms, null, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify, args =>
            {
                args.Abort = encrypted || sPassword == null;
                args.Password = sPassword;
                encrypted = true;
            });
            if (Document == null)
            {
                throw new BadPasswordException();
            }

            // PDFsharp saves without encryption; an encrypted file is saved encrypted again, with the
            // password given as its user and owner password.
            if (encrypted)
            {
                Document.SecuritySettings.UserPassword = sPassword;
                Document.SecuritySettings.OwnerPassword = sPassword;
            }
        }

        /// <summary>
        /// The document information, keyed without the leading slash.
        /// </summary>
        public Dictionary<string, string> Info
        {
            get
            {
                Dictionary<string, string> info = new Dictionary<string, string>();
                foreach (string key in Document.Info.Elements.Keys)
                {
                    PdfItem item = Document.Info.Elements[key];
                    info[key.Substring(1)] = item is PdfString ? ((PdfString)item).Value : item.ToString();
                }
                return info;
            }
        }

        public void Close()
        {
            Document.Dispose();
        }
    }

    public class BadPasswordException : Exception
    {
        public BadPasswordException() : base("Bad user password")
        {
        }
    }
}
