// Stand-in for Module1, the module's native functions. The native image-control core behind them
// is a Windows DLL that can't be had here, so this class does their work in memory: it copies and
// initialises the layout structs by their declared sizes, keeps a table of the controls it creates,
// allocates the filter lists as native memory and holds the internal clipboard.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Interop.Layouts.Header;
using Interop.Layouts.Memory;
using Interop.Layouts.Records;
using Interop.Runtime.Hosting;

internal static unsafe class Module1
{
	/// <summary>The error codes that GetErrorCode reports.</summary>
	internal const int ErrorNone = 0;
	internal const int ErrorNullParent = 1;
	internal const int ErrorNullRect = 2;

	/// <summary>The version that GetVersion reports: major in the high byte, minor in the low byte.</summary>
	internal const int Version = 0x0100;

	/// <summary>A control that CreateControl created: its handle, id and rectangle.</summary>
	internal class Control
	{
		internal IntPtr Handle;
		internal uint Id;
		internal NativeBlock16C Rect;
	}

	internal static readonly List<Control> Controls = new List<Control>();
	private static readonly Dictionary<ushort, ushort[]> clipboard = new Dictionary<ushort, ushort[]>();
	private static IntPtr importFilters;
	private static IntPtr exportFilters;
	private static int errorCode;

	/// <summary>Registers the module's clean-up, as a C++ module does when it loads.</summary>
	static Module1()
	{
		ShutdownHookStack.Instance.Register(OnShutdown);
	}

	/// <summary>Frees the filter lists and the control handles.</summary>
	private static void OnShutdown(object sender, EventArgs e)
	{
		FreeAllLibraries();
		foreach (Control control in Controls)
		{
			Marshal.FreeHGlobal(control.Handle);
		}
		Controls.Clear();
	}

	internal static void Copy(MemoryBlock* destination, MemoryBlock* source)
	{
		Buffer.MemoryCopy(source, destination, sizeof(MemoryBlock), sizeof(MemoryBlock));
	}

	/// <summary>Zeroes the whole declared block.</summary>
	internal static void Initialize(MemoryBlock* block)
	{
		for (int i = 0; i < sizeof(MemoryBlock); i++)
		{
			((byte*)block)[i] = 0;
		}
	}

	internal static void Copy(HeaderBlock.HeaderEntry* destination, HeaderBlock.HeaderEntry* source)
	{
		Buffer.MemoryCopy(source, destination, sizeof(HeaderBlock.HeaderEntry), sizeof(HeaderBlock.HeaderEntry));
	}

	internal static void Copy(RecordBlock.RecordKey* destination, RecordBlock.RecordKey* source)
	{
		Buffer.MemoryCopy(source, destination, sizeof(RecordBlock.RecordKey), sizeof(RecordBlock.RecordKey));
	}

	/// <summary>
	/// Creates a control under the parent window and returns its handle. A null parent or rect
	/// fails: null comes back and GetErrorCode tells why.
	/// </summary>
	internal static WindowHandle* CreateControl(WindowHandle* parent, uint id, NativeBlock16C* rect, ExtraParameters* exParams)
	{
		if (parent == null)
		{
			errorCode = ErrorNullParent;
			return null;
		}
		if (rect == null)
		{
			errorCode = ErrorNullRect;
			return null;
		}
		var control = new Control { Handle = Marshal.AllocHGlobal(sizeof(WindowHandle)), Id = id, Rect = *rect };
		Controls.Add(control);
		errorCode = ErrorNone;
		return (WindowHandle*)control.Handle;
	}

	/// <summary>Frees the filter lists; returns how many were freed.</summary>
	internal static int FreeAllLibraries()
	{
		int freed = 0;
		foreach (IntPtr list in new[] { importFilters, exportFilters })
		{
			if (list != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(list);
				freed++;
			}
		}
		importFilters = exportFilters = IntPtr.Zero;
		return freed;
	}

	internal static int GetErrorCode()
	{
		return errorCode;
	}

	internal static int GetVersion()
	{
		return Version;
	}

	/// <summary>The import filters: the formats that System.Drawing reads, as one ANSI string separated by ';'.</summary>
	internal static void* GetImportFilters()
	{
		if (importFilters == IntPtr.Zero)
		{
			importFilters = FilterList(ImageCodecInfo.GetImageDecoders());
		}
		return (void*)importFilters;
	}

	/// <summary>The export filters: the formats that System.Drawing writes, in the same form.</summary>
	internal static void* GetExportFilters()
	{
		if (exportFilters == IntPtr.Zero)
		{
			exportFilters = FilterList(ImageCodecInfo.GetImageEncoders());
		}
		return (void*)exportFilters;
	}

	private static IntPtr FilterList(ImageCodecInfo[] codecs)
	{
		return Marshal.StringToHGlobalAnsi(string.Join(";", codecs.Select(codec => codec.FormatDescription)));
	}

	/// <summary>Writes up to size of the formats held for the kind and returns how many were written.</summary>
	internal static ushort GetAvailableClipboardFormats(ushort kind, ushort* formats, ushort size)
	{
		ushort[] held;
		if (!clipboard.TryGetValue(kind, out held))
		{
			return 0;
		}
		ushort count = (ushort)Math.Min(held.Length, size);
		for (int i = 0; i < count; i++)
		{
			formats[i] = held[i];
		}
		return count;
	}

	/// <summary>Returns 1 when the clipboard holds formats of the kind, else 0.</summary>
	internal static int CanPaste(ushort kind)
	{
		return clipboard.ContainsKey(kind) ? 1 : 0;
	}

	internal static void ClearInternalClipboard()
	{
		clipboard.Clear();
	}

	/// <summary>Puts the formats of a kind on the internal clipboard; only tests call it.</summary>
	internal static void SetClipboardFormats(ushort kind, ushort[] formats)
	{
		clipboard[kind] = formats;
	}
}
