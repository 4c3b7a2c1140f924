/*
 * Supplies the constants, encodings and ID tables that ID3Frame uses. The static constructor
 * parses Typelines into Lookups, which map each frame ID to a FrameType, and prepares ISO-8859-1
 * and both UTF-16 encodings whose byte order marks GetUnicode tests.
 */
using System;
using System.Linq;
using System.Text;


namespace Talritix.Common.Basic.ID3 {
	public static class ID3Metrics {
		public const int V2HeaderLength = 10;
		public const int V2FrameHeaderLength = 10;
		public const int V1TagLength = 128;

		public static readonly byte[] BomLE;
		public static readonly byte[] BomBE;

		public const byte Encoded_ISO_8859_1 = 0;
		public const byte Encoded_Unicode = 1;

		static ID3Metrics() {
			// Each line is a FrameType name followed by the IDs of that type, split on commas.
			Typelines = new[] {
				"EncText,TIT1,TIT2,TIT3,TPE1,TPE2,TPE3,TPE4,TALB,TOAL,TOFN,TOLY,TOPE,TORY,TBPM,TCOM,TCON,TCOP,TENC,TEXT,TRCK,TOWN,TMED,TPUB,TKEY,TPOS,TRDA,TRSN,TRSO,TFLT,TIME,TLAN,TLEN,TSIZ,TSRC,TSSE,TYER,IPLS,TDAT,TDLY",
				"EncLangText,USER",
				"EncDescText,TXXX",
				"EncLangDescText,USLT,COMM",
				"Url,WOAR,WPUB,WCOP,WOAF,WOAS,WORS,WPAY,WCOM",
				"EncDescUrl,WXXX",
			};
			IdMulti = new[] {
				"TXXX", //Encoded text, Description as User defined marker
				"USLT", //Encoded text, Language3, Description as Content descriptor, Lyrics/text
				"COMM", //Encoded text, Language3, Description as Short content descriptor, The actual comment
				"WOAR", //Url Official artist/performer webpage
				"WCOM", //Url Official audio file webpage
				"WXXX", //Encoded text, Url as User defined URL link
			};
			EncIso = Encoding.GetEncoding("iso-8859-1");
			// The second argument makes GetPreamble return a byte order mark, and the third makes
			// invalid byte sequences throw instead of being replaced.
			EncLE = new UnicodeEncoding(false, true, true);
			EncBE = new UnicodeEncoding(true, true, true);
			BomLE = EncLE.GetPreamble();
			BomBE = EncBE.GetPreamble();
			// Must run after Typelines is set; Enum.Parse throws if a line's first token is not a
			// FrameType name.
			Lookups = Typelines.Select(t => t.Split(','))
				.Select(tokens => new TypeLookup { Type = (FrameType)Enum.Parse(typeof(FrameType), tokens[0]), Ids = tokens.Skip(1).ToArray() }).ToArray();
		}


		public static FrameType IdToType(string id) {
			return Lookups.FirstOrDefault(x => x.Ids.Contains(id)).Type;
		}


		public static bool? IsTextUnicode(string text) {
			if (string.IsNullOrEmpty(text)) {
				return null;
			}
			return text.Any(c => c > 127);
		}


		public static bool? IsTextBadChars(string text) {
			if (string.IsNullOrEmpty(text)) {
				return null;
			}
			// Tab and line feed are allowed; any other character below space, such as carriage
			// return, counts as bad.
			return text.Any(c => (c < '\t') || (c > '\n' && c < ' '));
		}


		public static readonly string[] Typelines;
		internal static readonly string[] IdMulti;
		internal static readonly TypeLookup[] Lookups;
		internal static readonly Encoding EncIso;
		internal static readonly Encoding EncLE;
		internal static readonly Encoding EncBE;


		public static bool AllowMulti(string id) {
			return IdMulti.Contains(id);
		}


		public static string GetAscii(byte[] data, int off, int count) {
			return EncIso.GetString(data, off, count);
		}


		public static string GetUnicode(byte[] data, int off, int count) {
			// An odd byte count cannot be UTF-16, so the result is null.
			if ((count % 2) != 0) {
				return null;
			}
			Encoding enc = EncLE;
			// A leading FF FE is skipped and little-endian is kept, while FE FF is skipped and
			// switches to big-endian; without either mark, little-endian is assumed.
			if (count >= 3) {
				if (data[off] == BomLE[0] && data[off + 1] == BomLE[1]) {
					off += 2;
					count -= 2;
				} else if (data[off] == BomBE[0] && data[off + 1] == BomBE[1]) {
					enc = EncBE;
					off += 2;
					count -= 2;
				}
			}
			return enc.GetString(data, off, count);
		}
	}
}
