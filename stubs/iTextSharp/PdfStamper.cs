// Stand-in for iTextSharp 5's PdfStamper, PdfDate and PdfName (not served here): only the members
// this program calls, handing the PDF work on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;

namespace iTextSharp.text.pdf
{
    public class PdfStamper
    {
        private PdfReader reader;
        private Stream os;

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
            set
            {
                PdfDictionary metadata = new PdfDictionary(reader.Document);
                metadata.Elements.SetName("/Type", "/Metadata");
                metadata.Elements.SetName("/Subtype", "/XML");
                metadata.CreateStream(value);
                reader.Document.Internals.AddObject(metadata);
                reader.Document.Internals.Catalog.Elements.SetReference("/Metadata", metadata);
            }
        }

        public void Close()
        {
            reader.Document.Save(os, false);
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

    public class PdfName
    {
        public static readonly PdfName MODDATE = new PdfName("ModDate");

        private string name;

        public PdfName(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
