// Stand-in for iTextSharp 5's XmpWriter (not served here): writes an empty XMP packet.
using System.IO;
using System.Text;

namespace iTextSharp.text.xml.xmp
{
    public class XmpWriter
    {
        private Stream os;

        public XmpWriter(Stream os)
        {
            this.os = os;
        }

        public void Close()
        {
            byte[] packet = new UTF8Encoding(false).GetBytes("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n"
                + "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"/></x:xmpmeta>\n"
                + "<?xpacket end=\"w\"?>");
            os.Write(packet, 0, packet.Length);
        }
    }
}
