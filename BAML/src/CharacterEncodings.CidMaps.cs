using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// CID to Unicode for the four CJK collections, from Adobe's UCS2 maps that PdfPig carries as
/// resources, one for each FontReader.FontKind.
/// </summary>
internal partial class CharacterEncodings {
	private static Dictionary<int, int> gb1Map, cns1Map, japan1Map, korea1Map;

	private static int Japan1ToUnicode(int code) {
		return Lookup(ref japan1Map, "Japan1", code);
	}

	private static int Cns1ToUnicode(int code) {
		return Lookup(ref cns1Map, "CNS1", code);
	}

	private static int Gb1ToUnicode(int code) {
		return Lookup(ref gb1Map, "GB1", code);
	}

	private static int Korea1ToUnicode(int code) {
		return Lookup(ref korea1Map, "Korea1", code);
	}

	/// <summary>
	/// The Unicode of the CID, packed as in FontReader.MapToUnicode, or 0 when the map lacks it.
	/// The map is read on first use.
	/// </summary>
	private static int Lookup(ref Dictionary<int, int> map, string collection, int code) {
		if (map == null) {
			map = ReadCidMap(collection);
		}
		int value;
		return map.TryGetValue(code, out value) ? value : 0;
	}

	private static Dictionary<int, int> ReadCidMap(string collection) {
		Dictionary<int, int> map = new Dictionary<int, int>();
		string text;
		using (Stream stream = typeof(UglyToad.PdfPig.PdfDocument).Assembly.GetManifestResourceStream("UglyToad.PdfPig.Resources.CMap.Adobe-" + collection + "-UCS2"))
		using (StreamReader reader = new StreamReader(stream)) {
			text = reader.ReadToEnd();
		}
		foreach (Match block in Regex.Matches(text, @"beginbfchar(.*?)endbfchar", RegexOptions.Singleline)) {
			foreach (Match pair in Regex.Matches(block.Groups[1].Value, @"<(\w+)>\s*<(\w+)>")) {
				map[Hex(pair.Groups[1].Value)] = Unicode(pair.Groups[2].Value);
			}
		}
		foreach (Match block in Regex.Matches(text, @"beginbfrange(.*?)endbfrange", RegexOptions.Singleline)) {
			foreach (Match range in Regex.Matches(block.Groups[1].Value, @"<(\w+)>\s*<(\w+)>\s*<(\w+)>")) {
				int low = Hex(range.Groups[1].Value), high = Hex(range.Groups[2].Value);
				// A range maps to consecutive values from the first; a pair steps its last unit.
				int first = Unicode(range.Groups[3].Value);
				int step = range.Groups[3].Value.Length >= 8 ? 1 << 16 : 1;
				for (int cid = low; cid <= high; cid++) {
					map[cid] = first + (cid - low) * step;
				}
			}
		}
		return map;
	}

	private static int Hex(string digits) {
		return System.Convert.ToInt32(digits, 16);
	}

	/// <summary>
	/// Up to two UTF-16 units: the first in the low 16 bits, the second in the high 16 bits.
	/// </summary>
	private static int Unicode(string digits) {
		int first = Hex(digits.Substring(0, 4));
		return digits.Length >= 8 ? first | Hex(digits.Substring(4, 4)) << 16 : first;
	}
}
