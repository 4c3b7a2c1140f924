/*
 * Holds one ID3v2 frame as a 10-byte header plus a data buffer and decodes both on demand. The
 * header properties read and write fixed header positions directly, and the major version passed
 * to the constructor chooses how the size is encoded. Text, TextEncoding, TextLanguage and
 * Description share one FrameData that FD parses from Data on first access and then keeps. Picture
 * decodes an APIC frame into a new object on every read, and string decoding goes through
 * ID3Metrics.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Talritix.Common.Basic.ID3 {
	public class ID3Frame {
		private readonly byte majorVersion;
		/// <summary>
		/// Filled by the first read of FD and never cleared, so later changes to Data or Header do
		/// not change what the text properties return.
		/// </summary>
		private FrameData _fd;

		public ID3Frame(byte majorVersion) {
			this.majorVersion = majorVersion;
			// Bytes 0–3 hold the ID, 4–7 the data size and 8–9 the two flag bytes.
			Header = new byte[10];
		}

		public int Offset { get; set; }

		public byte[] Header { get; private set; }

		public byte[] Data { get; set; }


		public string Id {
			get {
				return Encoding.ASCII.GetString(Header, 0, 4);
			}
			set {
				// "TIT2" passes; "tit2", "T1" or null fail, since null is tested as an empty
				// string.
				if (!Regex.IsMatch(value ?? "", @"^[A-Z][A-Z0-9]{3}$")) {
					throw new ArgumentException("Set ID '" + value + "' expects four uppsercase alphanumeric characters");
				}
				var clip = Encoding.ASCII.GetBytes(value);
				Buffer.BlockCopy(clip, 0, Header, 0, clip.Length);
			}
		}


		public byte? Flag1 {
			get {
				return Header[8];
			}
			set {
				// Null stores 0, so the getter never returns null.
				Header[8] = value ?? 0;
			}
		}


		public byte? Flag2 {
			get {
				return Header[9];
			}
			set {
				Header[9] = value ?? 0;
			}
		}


		public int DataLength {
			get {
				if (majorVersion == 3) {
					// Plain big-endian, so 00 00 01 00 gives 256.
					return (Header[4] << 24) | (Header[5] << 16) | (Header[6] << 8) | Header[7];
				}
				// Version 4 sizes use 7 bits per byte, so 00 00 02 00 is 256; a byte of 0x80 or more
				// cannot be part of such a size, so that case is rejected rather than guessed.
				int len1 = (Header[4] << 21) | (Header[5] << 14) | (Header[6] << 7) | Header[7];
				int len2 = (Header[4] << 24) | (Header[5] << 16) | (Header[6] << 8) | Header[7];
				if (((Header[4] | Header[5] | Header[6] | Header[7]) & 0x80) != 0) {
					throw new NotSupportedException(string.Format("v2.4 frame '{0}' with ambiguous length encoding ({1}/{2})", Id, len1, len2));
				}
				return len1;
			}
			set {
				// BitConverter yields the host byte order; reversing gives big-endian only on
				// little-endian hosts. Version 4 first spreads the value over 7 bits per byte.
				if (majorVersion != 3) {
					// Example: 300 (0x12C) becomes 0x22C, stored as 00 00 02 2C, which the getter
					// reads back as 2·128 + 44 = 300.
					value = (value & 0x7F) | ((value & 0x3F80) << 1) | ((value & 0x1FC000) << 2) | ((value & 0xFE00000) << 3);
				}
				byte[] clip = BitConverter.GetBytes(value).Reverse().ToArray();
				Buffer.BlockCopy(clip, 0, Header, 4, clip.Length);
			}
		}


		public ID3Picture Picture {
			get {
				if (Id != "APIC") {
					return null;
				}
				// Bounds parsing by both the declared size and the real buffer length.
				int dataLen = Math.Min(DataLength, Data.Length);
				if (dataLen < 5) {
					return null;
				}
				ID3Picture pic = new ID3Picture();
				// The MIME type runs from index 1 to the first zero byte, and -1 means there is no
				// terminator. Example: encoding 0 and "image/png" at 1–9 put the zero at 10, so
				// the picture type byte is Data[11].
				int off = Array.IndexOf(Data, (byte)0, 1);
				if (off < 1) {
					return null;
				}
				pic.MimeType = Encoding.ASCII.GetString(Data, 1, off - 1);
				off++;
				int len = dataLen - off;
				if (len < 1) {
					return null;
				}
				pic.Type = (ID3PictureType)Data[off];
				off++;
				len--;
				// Data[0] is the text encoding: 0 ends the description at a single zero byte, and
				// 1 ends it at a zero pair found by stepping two bytes from off.
				if (Data[0] == 0) {
					if (len < 2) {
						return null;
					}
					int term = Array.IndexOf(Data, (byte)0, off);
					if (term < off) {
						return null;
					}
					pic.Description = ID3Metrics.GetAscii(Data, off, term - off);
					off = term + 1;
				} else if (Data[0] == 1) {
					if (len < 3) {
						return null;
					}
					int? term = null;
					for (int i = off; i < dataLen - 1; i += 2) {
						if (Data[i] == 0 && Data[i + 1] == 0) {
							term = i;
							break;
						}
					}
					if (!term.HasValue) {
						return null;
					}
					pic.Description = ID3Metrics.GetUnicode(Data, off, term.Value - off);
					off = term.Value + 2;
				} else {
					return null;
				}
				// Everything after the description terminator up to dataLen is copied out as the
				// image bytes.
				len = dataLen - off;
				if (len < 1) {
					return null;
				}
				pic.PictureData = new byte[len];
				Buffer.BlockCopy(Data, off, pic.PictureData, 0, len);
				return pic;
			}
		}


		public string Dump() {
			// Shows the offset as eight hex digits, the ID, both flags in hex, and the data length
			// in hex and in decimal.
			return string.Format("{0:x8} {1,4} {2,2:x2} {3,2:x2} {4:x6} {5,5}", Offset, Id, Flag1, Flag2, Data.Length, Data.Length);
		}


		private sealed class FrameData {
			public byte? Encoding;
			public string Lang;
			public string Desc;
			public string Text;
		}


		public string Text {
			get {
				return FD.Text;
			}
		}


		public byte? TextEncoding {
			get {
				return FD.Encoding;
			}
		}


		public string TextLanguage {
			get {
				return FD.Lang;
			}
		}


		public string Description {
			get {
				return FD.Desc;
			}
		}


		private FrameData FD {
			get {
				if (_fd == null) {
					_fd = ParseFrameData();
				}
				return _fd;
			}
		}


		private FrameData ParseFrameData() {
			FrameData fd = new FrameData();
			// A type with no branch below leaves every field of fd null.
			FrameType ft = ID3Metrics.IdToType(Id);
			int len = Math.Min(DataLength, Data.Length);
			if (ft == FrameType.EncText) {
				if (len >= 1) {
					fd.Encoding = Data[0];
					if (Data[0] == 0) {
						fd.Text = ID3Metrics.GetAscii(Data, 1, len - 1);
					} else if (Data[0] == 1) {
						fd.Text = ID3Metrics.GetUnicode(Data, 1, len - 1);
					}
				}
			} else if (ft == FrameType.EncLangText) {
				if (len >= 4) {
					fd.Encoding = Data[0];
					// attempt ISO 639-2, else proceed with obsolete description
					if (Data[1] != 0) {
						fd.Lang = ID3Metrics.GetAscii(Data, 1, 3);
					}
					if (Data[0] == 0) {
						fd.Text = ID3Metrics.GetAscii(Data, 4, len - 4);
					} else if (Data[0] == 1) {
						fd.Text = ID3Metrics.GetUnicode(Data, 4, len - 4);
					}
				}
			} else if (ft == FrameType.EncDescText) {
				if (len >= 2) {
					fd.Encoding = Data[0];
					var s = Split(Data, 1, false);
					fd.Text = s[0];
					fd.Desc = s[1];
				}
			} else if (ft == FrameType.EncLangDescText) {
				if (len >= 5) {
					fd.Encoding = Data[0];
					fd.Lang = Encoding.ASCII.GetString(Data, 1, 3);
					var s = Split(Data, 4, false);
					fd.Text = s[0];
					fd.Desc = s[1];
				}
			} else if (ft == FrameType.Url) {
				if (len >= 1) {
					// URL frames carry no encoding byte, so the whole buffer up to len is text.
					fd.Text = ID3Metrics.GetAscii(Data, 0, len);
				}
			} else if (ft == FrameType.EncDescUrl) {
				if (len >= 2) {
					fd.Encoding = Data[0];
					// With isUrl set, the part after the terminator is read as single-byte even
					// when the encoding is 1.
					var s = Split(Data, 1, true);
					fd.Text = s[0];
					fd.Desc = s[1];
				}
			}
			return fd;
		}


		/// <summary>
		/// Bytes from off up to the first terminator become the description, and bytes after it up
		/// to the end of the array become the text; empty parts stay null. Example: 00 'a' 'b' 00
		/// 'x' with off 1 gives description "ab" and text "x".
		/// </summary>
		private static string[] Split(byte[] data, int off, bool isUrl) {
			string text = null;
			string desc = null;
			if (data[0] == 0) {
				int b = Array.IndexOf(data, (byte)0, off);
				if (b >= 0) {
					int a = b - off;
					if (a > 0) {
						desc = ID3Metrics.GetAscii(data, off, a);
					}
					int atLen = data.Length - b - 1;
					if (atLen > 0) {
						text = ID3Metrics.GetAscii(data, b + 1, atLen);
					}
				}
			} else if (data[0] == 1) {
				int? b = null;
				// Only zero pairs an even distance from off are found.
				for (int i = off; i < data.Length - 1; i += 2) {
					if ((data[i] == 0) && (data[i + 1] == 0)) {
						b = i;
						break;
					}
				}
				if (b != null) {
					int a = b.Value - off;
					if (a > 0) {
						desc = ID3Metrics.GetUnicode(data, off, a);
					}
					int atLen = data.Length - b.Value - 2;
					if (atLen > 0) {
						if (isUrl) {
							text = ID3Metrics.GetAscii(data, b.Value + 2, atLen);
						} else {
							text = ID3Metrics.GetUnicode(data, b.Value + 2, atLen);
						}
					}
				}
			}
			return new string[] { text, desc };
		}
	}
}
