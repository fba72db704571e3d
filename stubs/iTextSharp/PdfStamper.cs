// Stand-in for iTextSharp 5's PdfStamper and PdfDate (not served here): only the members
// this program calls, handing the PDF work on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharp.Pdf;

namespace iTextSharp.text.pdf
{
    public class PdfStamper
    {
        private PdfReader reader;
        private Stream os;
        private byte[] xmp;

        public PdfStamper(PdfReader reader, Stream os)
        {
            this.reader = reader;
            this.os = os;
        }

        /// <summary>
        /// Sets each key's value in the document information; a null value removes the key.
        /// </summary>
        public Dictionary<string, string> MoreInfo
        {
            set
            {
                foreach (KeyValuePair<string, string> entry in value)
                {
                    if (entry.Value == null)
                    {
                        reader.Document.Info.Elements.Remove("/" + entry.Key);
                    }
                    else
                    {
                        reader.Document.Info.Elements["/" + entry.Key] = new PdfString(entry.Value, PdfStringEncoding.Unicode);
                    }
                }
            }
        }

        /// <summary>
        /// These bytes become the document's XMP metadata stream.
        /// </summary>
        public byte[] XmpMetadata
        {
            set { xmp = value; }
        }

        public void Close()
        {
            PdfDocument doc = reader.Document;
            string info = "";
            foreach (string key in doc.Info.Elements.Keys)
            {
                PdfItem item = doc.Info.Elements[key];
                info += " " + PdfName(key.Substring(1)) + " " + (item is PdfSharp.Pdf.PdfName ? item.ToString() : PdfText(item is PdfString ? ((PdfString)item).Value : item.ToString()));
            }

            MemoryStream ms = new MemoryStream();
            doc.Save(ms, false);
            byte[] bytes = ms.ToArray();
            string saved = Latin1.GetString(bytes);
            int trailer = saved.LastIndexOf("trailer");
            int startxref = saved.LastIndexOf("startxref");
            string trailerDict = trailer < 0 ? "" : saved.Substring(trailer + 7, startxref - trailer - 7).Trim();

            // PDFsharp writes Creator, Producer and its own XMP packet on every save. In a file that is
            // not encrypted and ends in a plain trailer, an incremental update after its output puts
            // back the Info as set here and the XMP packet given.
            if (trailer >= 0 && !trailerDict.Contains("/Encrypt"))
            {
                string update = "\n";
                string xref = "xref\n" + doc.Info.Reference.ObjectNumber + " 1\n" + (bytes.Length + update.Length).ToString("D10") + " 00000 n\r\n";
                update += doc.Info.Reference.ObjectNumber + " 0 obj\n<<" + info + " >>\nendobj\n";
                if (xmp != null)
                {
                    int metadata = doc.Internals.Catalog.Elements.GetDictionary("/Metadata").Reference.ObjectNumber;
                    xref += metadata + " 1\n" + (bytes.Length + update.Length).ToString("D10") + " 00000 n\r\n";
                    update += metadata + " 0 obj\n<< /Type /Metadata /Subtype /XML /Length " + xmp.Length + " >>\nstream\n" + Latin1.GetString(xmp) + "\nendstream\nendobj\n";
                }
                string prev = saved.Substring(startxref + 9).Trim().Split('\r', '\n')[0];
                update += xref + "trailer\n" + trailerDict.Insert(2, " /Prev " + prev) + "\nstartxref\n" + (bytes.Length + update.Length) + "\n%%EOF\n";
                bytes = Latin1.GetBytes(saved + update);
            }

            os.Write(bytes, 0, bytes.Length);
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static string PdfName(string name)
        {
            string escaped = "/";
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                escaped += b > 32 && b < 127 && "()<>[]{}/%#".IndexOf((char)b) < 0 ? ((char)b).ToString() : "#" + b.ToString("X2");
            }
            return escaped;
        }

        private static string PdfText(string text)
        {
            foreach (char c in text)
            {
                if (c < 32 || c > 126)
                {
                    return "<FEFF" + BitConverter.ToString(Encoding.BigEndianUnicode.GetBytes(text)).Replace("-", "") + ">";
                }
            }
            return "(" + text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";
        }
    }

    public class PdfDate
    {
        private DateTime date;

        public PdfDate(DateTime d)
        {
            date = d;
        }

        /// <summary>
        /// The PDF date string, D:YYYYMMDDHHmmSS followed by the offset from UTC.
        /// </summary>
        public override string ToString()
        {
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(date);
            string zone = offset == TimeSpan.Zero ? "Z" : (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hh\\'mm\\'");
            return "D:" + date.ToString("yyyyMMddHHmmss") + zone;
        }
    }
}
