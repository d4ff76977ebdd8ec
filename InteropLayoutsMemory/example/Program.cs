/*
 * Calls the image-control functions once each in a fixed order and prints each result. It creates
 * a control with a parent and then without one, reading the error code after each call, prints
 * both filter strings before they are freed, then queries and clears the clipboard.
 */
using System;
using System.Runtime.InteropServices;
using NorvoZo;

/// <summary>
/// Calls each ImageControl function and prints the results.
/// </summary>
internal static unsafe class Program
{
	private static void Main()
	{
		Console.WriteLine("Version: 0x{0:X4}", ImageControl.GetVersion());
		WindowHandle parent;
		NativeBlock16C rect;
		WindowHandle* control = ImageControl.CreateControl(&parent, 7, &rect, null);
		Console.WriteLine("CreateControl: {0}, error code {1}", control != null ? "a handle" : "null", ImageControl.GetErrorCode());
		// With a null parent, the error code printed on the next line belongs to this call.
		control = ImageControl.CreateControl(null, 8, &rect, null);
		Console.WriteLine("CreateControl without parent: {0}, error code {1}", control != null ? "a handle" : "null", ImageControl.GetErrorCode());
		// Both filter strings are read as ANSI text before FreeAllLibraries runs.
		Console.WriteLine("Import filters: {0}", Marshal.PtrToStringAnsi((IntPtr)ImageControl.GetImportFilters()));
		Console.WriteLine("Export filters: {0}", Marshal.PtrToStringAnsi((IntPtr)ImageControl.GetExportFilters()));
		Console.WriteLine("FreeAllLibraries: {0} lists freed", ImageControl.FreeAllLibraries());
		// The 8 passed below matches this buffer, so at most eight formats are written.
		ushort* formats = stackalloc ushort[8];
		Console.WriteLine("Clipboard formats of kind 1: {0}, CanPaste: {1}", ImageControl.GetAvailableClipboardFormats(1, formats, 8), ImageControl.CanPaste(1));
		ImageControl.ClearInternalClipboard();
		Console.WriteLine("Internal clipboard cleared");
	}
}
