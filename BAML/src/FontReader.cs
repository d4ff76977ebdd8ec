using System.Collections.Generic;

/// <summary>
/// The caller's font as ResolveChars reads it: fill the plain fields, which ResolveChars reads
/// through the methods.
/// </summary>
internal class FontReader {
	/// <summary>
	/// The CJK character collection of a CID font; None for any other font.
	/// </summary>
	internal enum FontKind { None, GB1, CNS1, Japan1, Korea1 }

	// 1 WinAnsi, 2 MacRoman, 3 MacExpert, 4 Identity-H, 5 Identity-V, 6 the font's own encoding,
	// 7 and 8 GB code page, 9 and 10 UCS-2, 11 and 12 KSC code page.
	internal int Encoding;
	// The ToUnicode map, or null: each value packs the first UTF-16 unit in its low 16 bits and
	// the second in its high 16 bits.
	internal Dictionary<int, int> ToUnicode;
	// The font's own code-to-char map.
	internal Dictionary<int, char> Codes = new Dictionary<int, char>();
	internal FontKind Kind;
	// Whether ResolveChars runs its final check of ZapfDingbats and wide chars.
	internal bool FinalCheck;
	internal string BaseFont;

	// Set by ResolveChars for ZapfDingbats and for chars from 256 to 0xEFFF.
	internal bool HasWideChars;

	internal int GetEncoding() {
		return Encoding;
	}

	internal bool HasToUnicode() {
		return ToUnicode != null;
	}

	internal int MapToUnicode(int code) {
		int value;
		return ToUnicode.TryGetValue(code, out value) ? value : 0;
	}

	internal char MapCode(int code) {
		char value;
		return Codes.TryGetValue(code, out value) ? value : '\0';
	}

	internal FontKind GetKind() {
		return Kind;
	}

	internal bool HasFinalCheck() {
		return FinalCheck;
	}

	internal string GetBaseFont() {
		return BaseFont;
	}
}
