/*
 * Tests ID3Frame header encoding, the decoding of text, URL and picture frame payloads, and the
 * ID3Metrics helpers. Frames are built straight from raw payload bytes with the Frame and Bytes
 * helpers, not read from a file. Each test states a payload layout (encoding byte, language,
 * zero-terminated description, then data) and checks what the frame properties decode from it.
 */
using System;
using System.Linq;
using System.Text;
using Talritix.Common.Basic.ID3;
using Xunit;

namespace Talritix.Common.Basic.Tests
{
    public class ID3Tests
    {
        /// <summary>
        /// Version defaults to 3. DataLength is set from the payload so that the header length
        /// field agrees with Data.
        /// </summary>
        static ID3Frame Frame(string id, byte[] data, byte version = 3)
        {
            var f = new ID3Frame(version) { Id = id, Data = data };
            f.DataLength = data.Length;
            return f;
        }

        /// <summary>
        /// Strings are encoded as Latin-1, one byte per character, so "é" is a single byte. Byte
        /// arrays are copied as they are, and any other value goes through Convert.ToByte, so an
        /// int such as 0 becomes one byte and a value above 255 throws.
        /// </summary>
        static byte[] Bytes(params object[] parts) => parts.SelectMany(p => p is string s ? Encoding.Latin1.GetBytes(s) : p is byte[] b ? b : new[] { Convert.ToByte(p) }).ToArray();

        [Fact]
        public void Header_IdFlagsAndLength()
        {
            // A null Flag2 is written as a zero byte.
            var f = new ID3Frame(3) { Id = "TIT2", Flag1 = 0x40, Flag2 = null, Offset = 16 };
            f.DataLength = 256;
            Assert.Equal("TIT2", f.Id);
            // The header is 10 bytes: four ID characters, a big-endian length (256 gives 0, 0, 1,
            // 0), then the two flag bytes.
            Assert.Equal(new byte[] { 0x54, 0x49, 0x54, 0x32, 0, 0, 1, 0, 0x40, 0 }, f.Header);
            Assert.Equal(256, f.DataLength);
            f.Data = new byte[3];
            // Dump writes the offset as eight hex digits (16 becomes 00000010), then the ID, the
            // flags in hex and the length; with three bytes of Data, both length fields show 3.
            Assert.Equal("00000010 TIT2 40 00 000003     3", f.Dump());

            // The ID must be exactly four upper-case characters; lower case, three characters and
            // null are all rejected.
            Assert.Throws<ArgumentException>(() => f.Id = "tit2");
            Assert.Throws<ArgumentException>(() => f.Id = "TIT");
            Assert.Throws<ArgumentException>(() => f.Id = null);

            // Version 4 stores the size with seven bits per byte. 0x7F fits in the last byte, and
            // 300 = 2 × 128 + 44, so header byte 6 becomes 0x02.
            var v4 = new ID3Frame(4) { Id = "TIT2" };
            v4.DataLength = 0x7F;
            Assert.Equal(0x7F, v4.DataLength);
            v4.DataLength = 300;
            Assert.Equal((byte)0x02, v4.Header[6]);
            Assert.Equal(300, v4.DataLength);
            // Setting the high bit of a size byte makes the size unreadable, so the getter throws.
            v4.Header[7] = 0x80;
            Assert.Throws<NotSupportedException>(() => v4.DataLength);
        }

        [Fact]
        public void TextFrames_EachLayoutAndEncoding()
        {
            // Encoding byte 0 is Latin-1.
            Assert.Equal("Héllo", Frame("TIT2", Bytes(0, "Héllo")).Text);
            // Encoding byte 1 followed by a little-endian BOM decodes as UTF-16, and TextEncoding
            // reports the 1.
            var le = Frame("TPE1", Bytes(1, ID3Metrics.BomLE, Encoding.Unicode.GetBytes("Ωmega")));
            Assert.Equal(("Ωmega", (byte?)1), (le.Text, le.TextEncoding));
            Assert.Equal("Ωmega", Frame("TPE1", Bytes(1, ID3Metrics.BomBE, Encoding.BigEndianUnicode.GetBytes("Ωmega"))).Text);
            // An encoding-1 payload of 0x41, 0, 0x42 (no BOM and an odd byte count) yields null
            // text.
            Assert.Null(Frame("TPE1", Bytes(1, 0x41, 0, 0x42)).Text);

            // The USER layout is the encoding byte, a three-character language, then the text;
            // zero bytes in place of a language give a null language.
            var user = Frame("USER", Bytes(0, "eng", "terms"));
            Assert.Equal(("eng", "terms"), (user.TextLanguage, user.Text));
            Assert.Null(Frame("USER", Bytes(0, 0, 0, 0, "terms")).TextLanguage);

            // The TXXX description ends at one zero byte in Latin-1 and at two zero bytes in
            // UTF-16. Here the UTF-16 text has no BOM and still decodes.
            var txxx = Frame("TXXX", Bytes(0, "key", 0, "value"));
            Assert.Equal(("key", "value"), (txxx.Description, txxx.Text));
            var txxxU = Frame("TXXX", Bytes(1, Encoding.Unicode.GetBytes("ké"), 0, 0, Encoding.Unicode.GetBytes("vé")));
            Assert.Equal(("ké", "vé"), (txxxU.Description, txxxU.Text));

            // The COMM layout is encoding, language, a short description ending in zero, then the
            // long text.
            var comm = Frame("COMM", Bytes(0, "fra", "court", 0, "long texte"));
            Assert.Equal(("fra", "court", "long texte"), (comm.TextLanguage, comm.Description, comm.Text));

            // URL frames have no encoding byte, so TextEncoding is null and the whole payload is
            // the URL.
            var woar = Frame("WOAR", Bytes("http://a.example/"));
            Assert.Equal(("http://a.example/", (byte?)null), (woar.Text, woar.TextEncoding));

            // In WXXX the encoding applies to the description only; the URL after the double zero
            // is Latin-1 bytes.
            var wxxx = Frame("WXXX", Bytes(1, Encoding.Unicode.GetBytes("lien"), 0, 0, "http://b.example/"));
            Assert.Equal(("lien", "http://b.example/"), (wxxx.Description, wxxx.Text));
        }

        [Fact]
        public void Picture_ReadsMimeTypeDescriptionAndData()
        {
            // The APIC layout is encoding, a zero-terminated MIME type, a picture-type byte, a
            // terminated description, then the raw image bytes.
            var pic = Frame("APIC", Bytes(0, "image/png", 0, (byte)ID3PictureType.Cover_Front, "front", 0, 0x89, 0x50)).Picture;
            Assert.Equal(("image/png", ID3PictureType.Cover_Front, "front"), (pic.MimeType, pic.Type, pic.Description));
            Assert.Equal(new byte[] { 0x89, 0x50 }, pic.PictureData);

            // The MIME type stays Latin-1 even with encoding 1. Type byte 4 maps to Cover_Back,
            // and the UTF-16 description ends in a double zero.
            var upic = Frame("APIC", Bytes(1, "image/jpeg", 0, 4, ID3Metrics.BomLE, Encoding.Unicode.GetBytes("bk"), 0, 0, 0xFF)).Picture;
            Assert.Equal(("bk", ID3PictureType.Cover_Back), (upic.Description, upic.Type));
            Assert.Equal(new byte[] { 0xFF }, upic.PictureData);

            // Picture is null for a frame that is not APIC, for a description without its
            // terminator, and for encoding byte 2.
            Assert.Null(Frame("TIT2", Bytes(0, "x")).Picture);
            Assert.Null(Frame("APIC", Bytes(0, "image/png", 0, 3, "no end")).Picture);
            Assert.Null(Frame("APIC", Bytes(2, "image/png", 0, 3, "x", 0, 1)).Picture);
        }

        [Fact]
        public void Metrics_Helpers()
        {
            // IdToType maps a frame ID to its payload layout, and an unknown ID maps to Undefined.
            Assert.Equal(FrameType.EncLangDescText, ID3Metrics.IdToType("COMM"));
            Assert.Equal(FrameType.EncDescUrl, ID3Metrics.IdToType("WXXX"));
            Assert.Equal(FrameType.Undefined, ID3Metrics.IdToType("ZZZZ"));
            Assert.True(ID3Metrics.AllowMulti("TXXX"));
            Assert.False(ID3Metrics.AllowMulti("TIT2"));
            // IsTextUnicode returns null for an empty string, and "é", which lies outside ASCII,
            // already counts as Unicode.
            Assert.Equal((bool?)true, ID3Metrics.IsTextUnicode("café"));
            Assert.Equal((bool?)false, ID3Metrics.IsTextUnicode("cafe"));
            Assert.Null(ID3Metrics.IsTextUnicode(""));
            // Tab and newline are allowed, but a carriage return counts as a bad character.
            Assert.Equal((bool?)false, ID3Metrics.IsTextBadChars("a\tb\nc"));
            Assert.Equal((bool?)true, ID3Metrics.IsTextBadChars("a\rb"));
            // GetUnicode on three zero bytes returns null. GetAscii takes a start index and a
            // count, so (1, 2) reads "AB" out of "xABx".
            Assert.Null(ID3Metrics.GetUnicode(new byte[3], 0, 3));
            Assert.Equal("AB", ID3Metrics.GetAscii(Bytes("xABx"), 1, 2));
        }
    }
}
