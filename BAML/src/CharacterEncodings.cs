internal partial class CharacterEncodings {
	/// <summary>
	/// Maps one font character code to up to two UTF-16 units, chosen by the reader's encoding and
	/// font kind. It may set reader.HasWideChars as a side effect.
	/// </summary>
	internal static char[] ResolveChars(FontReader reader, int code) {
		ushort mapped;
		// The encoding number picks the branch below, but a reader with HasToUnicode() takes the
		// first branch whatever its encoding, so encoding 6 only matters there as a fallback when
		// the lookup gives zero.
		int encoding = reader.GetEncoding();
		// chars[1] is written only in the reader.HasToUnicode() branch. Every other path returns it
		// as '\0'.
		char[] chars = new char[2];
		byte[] gbBytes, kscBytes;
		if (reader.HasToUnicode()) {
			// The low 16 bits of the looked-up value become chars[0] and the high 16 bits become
			// chars[1]; for example, value 0x00410042 gives chars[0] = 0x0042 and chars[1] =
			// 0x0041, while a value below 0x10000 leaves chars[1] as '\0'.
			int value = reader.MapToUnicode(code);
			chars[0] = (char) value;
			chars[1] = (char) (value >> 16);
			// A lookup whose low half is zero is retried through reader.MapCode, but only for
			// encoding 6; any other encoding keeps the '\0'.
			if (chars[0] == 0 && encoding == 6) {
				chars[0] = reader.MapCode(code);
			}
		}
		else if (encoding == 1) {
			// The cases here give the same code points that WinAnsiChar returns as char literals
			// for the same codes, for example 128 gives 8364, which is '€'.
			switch (code) {
				case 128: {
					mapped = 8364;
					break;
				}

				case 130: {
					mapped = 8218;
					break;
				}

				case 131: {
					mapped = 402;
					break;
				}

				case 132: {
					mapped = 8222;
					break;
				}

				case 133: {
					mapped = 8230;
					break;
				}

				case 134: {
					mapped = 8224;
					break;
				}

				case 135: {
					mapped = 8225;
					break;
				}

				case 136: {
					mapped = 710;
					break;
				}

				case 137: {
					mapped = 8240;
					break;
				}

				case 138: {
					mapped = 352;
					break;
				}

				case 139: {
					mapped = 8249;
					break;
				}

				case 140: {
					mapped = 338;
					break;
				}

				case 142: {
					mapped = 381;
					break;
				}

				case 145: {
					mapped = 8216;
					break;
				}

				case 146: {
					mapped = 8217;
					break;
				}

				case 147: {
					mapped = 8220;
					break;
				}

				case 148: {
					mapped = 8221;
					break;
				}

				case 149: {
					mapped = 8226;
					break;
				}

				case 150: {
					mapped = 8211;
					break;
				}

				case 151: {
					mapped = 8212;
					break;
				}

				case 152: {
					mapped = 732;
					break;
				}

				case 153: {
					mapped = 8482;
					break;
				}

				case 154: {
					mapped = 353;
					break;
				}

				case 155: {
					mapped = 8250;
					break;
				}

				case 156: {
					mapped = 339;
					break;
				}

				case 158: {
					mapped = 382;
					break;
				}

				case 159: {
					mapped = 376;
					break;
				}

				default: {
					// Codes with no case, such as 65 or the gaps 129, 141, 143, 144 and 157, pass
					// through unchanged; a code above 65535 wraps in the ushort cast, so 65601
					// gives 65.
					mapped = (ushort) code;
					break;
				}
			}
			chars[0] = (char) mapped;
		}
		else if (encoding == 2) {
			// MacRomanChar passes codes below 128 through, maps 128 to 255 through its table and
			// turns anything from 256 up into a space.
			chars[0] = MacRomanChar(code);
		}
		else if (encoding == 3) {
			// The throw leaves before the final check below, so reader.HasWideChars is not touched
			// for this encoding.
			throw new System.ApplicationException("MacExpertEncoding not supported.");
		}
		else if (encoding == 6) {
			// Encoding 6 defers entirely to the reader's own MapCode table, the same call the
			// first branch uses as its fallback.
			chars[0] = reader.MapCode(code);
		}
		else if (encoding == 7 || encoding == 8) {
			// Encoding.GetEncoding throws if code page 936 is not available to the runtime, and
			// the conversion fails with it.
			System.Text.Encoding source = System.Text.Encoding.GetEncoding(936);
			System.Text.Encoding unicode = System.Text.Encoding.Unicode;
			gbBytes = new byte[2];
			// The code is split high byte first into a two-byte sequence; any bits above the low
			// 16 are dropped by the byte casts.
			gbBytes[0] = (byte) (code >> 8);
			gbBytes[1] = (byte) code;
			gbBytes = System.Text.Encoding.Convert(source, unicode, gbBytes);
			// Encoding.Unicode writes UTF-16 little-endian, so the first output byte is the low
			// half; output bytes {0x2D, 0x4E} rebuild as 0x4E2D.
			chars[0] = (char) (gbBytes[1] * 256u + gbBytes[0]);
		}
		else {
			// This test admits encodings 9 to 12 with any font kind, and any encoding with one of
			// the four listed kinds; a listed kind whose encoding matches none of the inner
			// branches, say 0, leaves chars[0] as '\0'.
			if (encoding == 11 || encoding == 12 || encoding == 9 || encoding == 10 || reader.GetKind() == FontReader.FontKind.GB1 || reader.GetKind() == FontReader.FontKind.CNS1 || reader.GetKind() == FontReader.FontKind.Japan1 || reader.GetKind() == FontReader.FontKind.Korea1) {
				if (encoding == 11 || encoding == 12) {
					// Same byte split and little-endian rebuild as the branch for encodings 7 and
					// 8, with code page 949 as the source.
					System.Text.Encoding source = System.Text.Encoding.GetEncoding(949);
					System.Text.Encoding unicode = System.Text.Encoding.Unicode;
					kscBytes = new byte[2];
					kscBytes[0] = (byte) (code >> 8);
					kscBytes[1] = (byte) code;
					kscBytes = System.Text.Encoding.Convert(source, unicode, kscBytes);
					chars[0] = (char) (kscBytes[1] * 256u + kscBytes[0]);
				}
				else if (encoding == 9 || encoding == 10) {
					// The code is used as a UTF-16 unit as is, so a code above 65535 keeps only
					// its low 16 bits.
					chars[0] = (char) code;
				}
				else if (encoding == 4 || encoding == 5) {
					// Encodings 4 and 5 reach this point only with one of the four kinds, which
					// then picks the lookup; each lookup's int result is cast to char, keeping its
					// low 16 bits.
					if (reader.GetKind() == FontReader.FontKind.Japan1) {
						chars[0] = (char) Japan1ToUnicode(code);
					}
					else if (reader.GetKind() == FontReader.FontKind.CNS1) {
						chars[0] = (char) Cns1ToUnicode(code);
					}
					else if (reader.GetKind() == FontReader.FontKind.GB1) {
						chars[0] = (char) Gb1ToUnicode(code);
					}
					else if (reader.GetKind() == FontReader.FontKind.Korea1) {
						chars[0] = (char) Korea1ToUnicode(code);
					}
				}
			}
			else if (chars[0] == 0 && code >= 32) {
				// This is reached for encodings outside those handled above and a kind outside the
				// four; chars[0] is still '\0' here, so codes 32 and up pass through as is and
				// codes below 32 stay '\0'.
				chars[0] = (char) code;
			}
		}
		// The final check runs after every branch except the throw; it can override chars[0] and
		// it only ever sets HasWideChars to true, never back to false.
		if (reader.HasFinalCheck()) {
			// The base font name must equal "ZapfDingbats" exactly; for that font chars[0] is
			// replaced by the ZapfDingbatsChar result no matter what the branch above produced,
			// chars[1] is kept, and the wide flag is set unconditionally.
			if (reader.GetBaseFont() == "ZapfDingbats") {
				reader.HasWideChars = true;
				chars[0] = ZapfDingbatsChar(code);
			}
			else {
				// Only chars[0] is tested: 0x2022 (8226) sets the flag, while 0x41 and anything
				// from 0xF000 (61440) up do not.
				if (chars[0] > 255 && chars[0] < 61440) {
					reader.HasWideChars = true;
				}
			}
		}
		return chars;
	}

	/// <summary>
	/// Maps one byte code to a dingbat character with one case per code; codes 33 to 126, 128 to
	/// 141, 161 to 239 and 241 to 254 have entries, for example 72 returns '★' and 172 returns '①'.
	/// </summary>
	private static char ZapfDingbatsChar(int code) {
		switch (code) {
			case 33: {
				return '✁';
			}

			case 34: {
				return '✂';
			}

			case 35: {
				return '✃';
			}

			case 36: {
				return '✄';
			}

			case 37: {
				return '☎';
			}

			case 38: {
				return '✆';
			}

			case 39: {
				return '✇';
			}

			case 40: {
				return '✈';
			}

			case 41: {
				return '✉';
			}

			case 42: {
				return '☛';
			}

			case 43: {
				return '☞';
			}

			case 44: {
				return '✌';
			}

			case 45: {
				return '✍';
			}

			case 46: {
				return '✎';
			}

			case 47: {
				return '✏';
			}

			case 48: {
				return '✐';
			}

			case 49: {
				return '✑';
			}

			case 50: {
				return '✒';
			}

			case 51: {
				return '✓';
			}

			case 52: {
				return '✔';
			}

			case 53: {
				return '✕';
			}

			case 54: {
				return '✖';
			}

			case 55: {
				return '✗';
			}

			case 56: {
				return '✘';
			}

			case 57: {
				return '✙';
			}

			case 58: {
				return '✚';
			}

			case 59: {
				return '✛';
			}

			case 60: {
				return '✜';
			}

			case 61: {
				return '✝';
			}

			case 62: {
				return '✞';
			}

			case 63: {
				return '✟';
			}

			case 64: {
				return '✠';
			}

			case 65: {
				return '✡';
			}

			case 66: {
				return '✢';
			}

			case 67: {
				return '✣';
			}

			case 68: {
				return '✤';
			}

			case 69: {
				return '✥';
			}

			case 70: {
				return '✦';
			}

			case 71: {
				return '✧';
			}

			case 72: {
				return '★';
			}

			case 73: {
				return '✩';
			}

			case 74: {
				return '✪';
			}

			case 75: {
				return '✫';
			}

			case 76: {
				return '✬';
			}

			case 77: {
				return '✭';
			}

			case 78: {
				return '✮';
			}

			case 79: {
				return '✯';
			}

			case 80: {
				return '✰';
			}

			case 81: {
				return '✱';
			}

			case 82: {
				return '✲';
			}

			case 83: {
				return '✳';
			}

			case 84: {
				return '✴';
			}

			case 85: {
				return '✵';
			}

			case 86: {
				return '✶';
			}

			case 87: {
				return '✷';
			}

			case 88: {
				return '✸';
			}

			case 89: {
				return '✹';
			}

			case 90: {
				return '✺';
			}

			case 91: {
				return '✻';
			}

			case 92: {
				return '✼';
			}

			case 93: {
				return '✽';
			}

			case 94: {
				return '✾';
			}

			case 95: {
				return '✿';
			}

			case 96: {
				return '❀';
			}

			case 97: {
				return '❁';
			}

			case 98: {
				return '❂';
			}

			case 99: {
				return '❃';
			}

			case 100: {
				return '❄';
			}

			case 101: {
				return '❅';
			}

			case 102: {
				return '❆';
			}

			case 103: {
				return '❇';
			}

			case 104: {
				return '❈';
			}

			case 105: {
				return '❉';
			}

			case 106: {
				return '❊';
			}

			case 107: {
				return '❋';
			}

			case 108: {
				return '●';
			}

			case 109: {
				return '❍';
			}

			case 110: {
				return '■';
			}

			case 111: {
				return '❏';
			}

			case 112: {
				return '❐';
			}

			case 113: {
				return '❑';
			}

			case 114: {
				return '❒';
			}

			case 115: {
				return '▲';
			}

			case 116: {
				return '▼';
			}

			case 117: {
				return '◆';
			}

			case 118: {
				return '❖';
			}

			case 119: {
				return '◗';
			}

			case 120: {
				return '❘';
			}

			case 121: {
				return '❙';
			}

			case 122: {
				return '❚';
			}

			case 123: {
				return '❛';
			}

			case 124: {
				return '❜';
			}

			case 125: {
				return '❝';
			}

			case 126: {
				return '❞';
			}

			case 128: {
				return '❨';
			}

			case 129: {
				return '❩';
			}

			case 130: {
				return '❪';
			}

			case 131: {
				return '❫';
			}

			case 132: {
				return '❬';
			}

			case 133: {
				return '❭';
			}

			case 134: {
				return '❮';
			}

			case 135: {
				return '❯';
			}

			case 136: {
				return '❰';
			}

			case 137: {
				return '❱';
			}

			case 138: {
				return '❲';
			}

			case 139: {
				return '❳';
			}

			case 140: {
				return '❴';
			}

			case 141: {
				return '❵';
			}

			case 161: {
				return '❡';
			}

			case 162: {
				return '❢';
			}

			case 163: {
				return '❣';
			}

			case 164: {
				return '❤';
			}

			case 165: {
				return '❥';
			}

			case 166: {
				return '❦';
			}

			case 167: {
				return '❧';
			}

			case 168: {
				return '♣';
			}

			case 169: {
				return '♦';
			}

			case 170: {
				return '♥';
			}

			case 171: {
				return '♠';
			}

			case 172: {
				return '①';
			}

			case 173: {
				return '②';
			}

			case 174: {
				return '③';
			}

			case 175: {
				return '④';
			}

			case 176: {
				return '⑤';
			}

			case 177: {
				return '⑥';
			}

			case 178: {
				return '⑦';
			}

			case 179: {
				return '⑧';
			}

			case 180: {
				return '⑨';
			}

			case 181: {
				return '⑩';
			}

			case 182: {
				return '❶';
			}

			case 183: {
				return '❷';
			}

			case 184: {
				return '❸';
			}

			case 185: {
				return '❹';
			}

			case 186: {
				return '❺';
			}

			case 187: {
				return '❻';
			}

			case 188: {
				return '❼';
			}

			case 189: {
				return '❽';
			}

			case 190: {
				return '❾';
			}

			case 191: {
				return '❿';
			}

			case 192: {
				return '➀';
			}

			case 193: {
				return '➁';
			}

			case 194: {
				return '➂';
			}

			case 195: {
				return '➃';
			}

			case 196: {
				return '➄';
			}

			case 197: {
				return '➅';
			}

			case 198: {
				return '➆';
			}

			case 199: {
				return '➇';
			}

			case 200: {
				return '➈';
			}

			case 201: {
				return '➉';
			}

			case 202: {
				return '➊';
			}

			case 203: {
				return '➋';
			}

			case 204: {
				return '➌';
			}

			case 205: {
				return '➍';
			}

			case 206: {
				return '➎';
			}

			case 207: {
				return '➏';
			}

			case 208: {
				return '➐';
			}

			case 209: {
				return '➑';
			}

			case 210: {
				return '➒';
			}

			case 211: {
				return '➓';
			}

			case 212: {
				return '➔';
			}

			case 213: {
				return '→';
			}

			case 214: {
				return '↔';
			}

			case 215: {
				return '↕';
			}

			case 216: {
				return '➘';
			}

			case 217: {
				return '➙';
			}

			case 218: {
				return '➚';
			}

			case 219: {
				return '➛';
			}

			case 220: {
				return '➜';
			}

			case 221: {
				return '➝';
			}

			case 222: {
				return '➞';
			}

			case 223: {
				return '➟';
			}

			case 224: {
				return '➠';
			}

			case 225: {
				return '➡';
			}

			case 226: {
				return '➢';
			}

			case 227: {
				return '➣';
			}

			case 228: {
				return '➤';
			}

			case 229: {
				return '➥';
			}

			case 230: {
				return '➦';
			}

			case 231: {
				return '➧';
			}

			case 232: {
				return '➨';
			}

			case 233: {
				return '➩';
			}

			case 234: {
				return '➪';
			}

			case 235: {
				return '➫';
			}

			case 236: {
				return '➬';
			}

			case 237: {
				return '➭';
			}

			case 238: {
				return '➮';
			}

			case 239: {
				return '➯';
			}

			case 241: {
				return '➱';
			}

			case 242: {
				return '➲';
			}

			case 243: {
				return '➳';
			}

			case 244: {
				return '➴';
			}

			case 245: {
				return '➵';
			}

			case 246: {
				return '➶';
			}

			case 247: {
				return '➷';
			}

			case 248: {
				return '➸';
			}

			case 249: {
				return '➹';
			}

			case 250: {
				return '➺';
			}

			case 251: {
				return '➻';
			}

			case 252: {
				return '➼';
			}

			case 253: {
				return '➽';
			}

			case 254: {
				return '➾';
			}
		}
		// Codes without a case, such as 32, 127, 142 to 160, 240 and 255, come back unchanged as
		// their own value cast to char.
		return (char) code;
	}

	/// <summary>
	/// Maps the same 27 codes as the encoding 1 switch in ResolveChars to the same characters,
	/// written as char literals, and returns any other code cast to char unchanged.
	/// </summary>
	private static char WinAnsiChar(int code) {
		switch (code) {
			case 128: {
				return '€';
			}

			case 130: {
				return '‚';
			}

			case 131: {
				return 'ƒ';
			}

			case 132: {
				return '„';
			}

			case 133: {
				return '…';
			}

			case 134: {
				return '†';
			}

			case 135: {
				return '‡';
			}

			case 136: {
				return 'ˆ';
			}

			case 137: {
				return '‰';
			}

			case 138: {
				return 'Š';
			}

			case 139: {
				return '‹';
			}

			case 140: {
				return 'Œ';
			}

			case 142: {
				return 'Ž';
			}

			case 145: {
				return '‘';
			}

			case 146: {
				return '’';
			}

			case 147: {
				return '“';
			}

			case 148: {
				return '”';
			}

			case 149: {
				return '•';
			}

			case 150: {
				return '–';
			}

			case 151: {
				return '—';
			}

			case 152: {
				return '˜';
			}

			case 153: {
				return '™';
			}

			case 154: {
				return 'š';
			}

			case 155: {
				return '›';
			}

			case 156: {
				return 'œ';
			}

			case 158: {
				return 'ž';
			}

			case 159: {
				return 'Ÿ';
			}
		}
		return (char) code;
	}

	private static char MacRomanChar(int code) {
		// The 128-entry table for codes 128 to 255 is allocated and filled on every call before
		// the range tests below.
		char[] table = new char[128];
		table[0] = 'Ä';
		table[1] = 'Å';
		table[2] = 'Ç';
		table[3] = 'É';
		table[4] = 'Ñ';
		table[5] = 'Ö';
		table[6] = 'Ü';
		table[7] = 'á';
		table[8] = 'à';
		table[9] = 'â';
		table[10] = 'ä';
		table[11] = 'ã';
		table[12] = 'å';
		table[13] = 'ç';
		table[14] = 'é';
		table[15] = 'è';
		table[16] = 'ê';
		table[17] = 'ë';
		table[18] = 'í';
		table[19] = 'ì';
		table[20] = 'î';
		table[21] = 'ï';
		table[22] = 'ñ';
		table[23] = 'ó';
		table[24] = 'ò';
		table[25] = 'ô';
		table[26] = 'ö';
		table[27] = 'õ';
		table[28] = 'ú';
		table[29] = 'ù';
		table[30] = 'û';
		table[31] = 'ü';
		table[32] = '†';
		table[33] = '°';
		table[34] = '¢';
		table[35] = '£';
		table[36] = '§';
		table[37] = '•';
		table[38] = '¶';
		table[39] = 'ß';
		table[40] = '®';
		table[41] = '©';
		table[42] = '™';
		table[43] = '´';
		table[44] = '¨';
		table[45] = '≠';
		table[46] = 'Æ';
		table[47] = 'Ø';
		table[48] = '∞';
		table[49] = '±';
		table[50] = '≤';
		table[51] = '≥';
		table[52] = '¥';
		table[53] = 'µ';
		table[54] = '∂';
		table[55] = '∑';
		table[56] = '∏';
		table[57] = 'π';
		table[58] = '∫';
		table[59] = 'ª';
		table[60] = 'º';
		table[61] = 'Ω';
		table[62] = 'æ';
		table[63] = 'ø';
		table[64] = '¿';
		table[65] = '¡';
		table[66] = '¬';
		table[67] = '√';
		table[68] = 'ƒ';
		table[69] = '≈';
		table[70] = '∆';
		table[71] = '«';
		table[72] = '»';
		table[73] = '…';
		table[74] = '\u00a0';
		table[75] = 'À';
		table[76] = 'Ã';
		table[77] = 'Õ';
		table[78] = 'Œ';
		table[79] = 'œ';
		table[80] = '–';
		table[81] = '—';
		table[82] = '“';
		table[83] = '”';
		table[84] = '‘';
		table[85] = '’';
		table[86] = '÷';
		table[87] = '◊';
		table[88] = 'ÿ';
		table[89] = 'Ÿ';
		table[90] = '⁄';
		table[91] = '€';
		table[92] = '‹';
		table[93] = '›';
		table[94] = 'ﬁ';
		table[95] = 'ﬂ';
		table[96] = '‡';
		table[97] = '·';
		table[98] = '‚';
		table[99] = '„';
		table[100] = '‰';
		table[101] = 'Â';
		table[102] = 'Ê';
		table[103] = 'Á';
		table[104] = 'Ë';
		table[105] = 'È';
		table[106] = 'Í';
		table[107] = 'Î';
		table[108] = 'Ï';
		table[109] = 'Ì';
		table[110] = 'Ó';
		table[111] = 'Ô';
		table[112] = '\uF8FF';
		table[113] = 'Ò';
		table[114] = 'Ú';
		table[115] = 'Û';
		table[116] = 'Ù';
		table[117] = 'ı';
		table[118] = 'ˆ';
		table[119] = '˜';
		table[120] = '¯';
		table[121] = '˘';
		table[122] = '˙';
		table[123] = '˚';
		table[124] = '¸';
		table[125] = '˝';
		table[126] = '˛';
		table[127] = 'ˇ';
		// A negative code also lands here and wraps when cast, so -1 returns U+FFFF.
		if (code < 128) {
			return (char) code;
		}
		// Codes 128 to 255 index the table by their offset from 128, so 128 reads table[0] and 255
		// reads table[127].
		if (code < 256) {
			// For example, code 165 reads table[37], which is '•'.
			return table[code - 128];
		}
		// Any code from 256 up, for example 300, yields a space rather than an index outside the
		// table.
		return ' ';
	}
}
