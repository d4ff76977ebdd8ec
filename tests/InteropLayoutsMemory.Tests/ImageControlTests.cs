/*
 * Calls ImageControl's entry points with raw pointers and checks the results through Module1's
 * Controls list and error constants. Controls are made from a parent handle and a 16-byte
 * rectangle, and clipboard and filter queries return native strings or fill caller buffers up to a
 * given size. The copy helpers move fixed-size layout blocks. The last tests check
 * ShutdownHookStack, whose handlers run last-in first-out when an application domain unloads.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Interop.Layouts.Header;
using Interop.Layouts.Memory;
using Interop.Layouts.Records;
using Interop.Runtime.Hosting;
using NorvoZo;
using Xunit;

namespace InteropLayoutsMemory.Tests
{
	public unsafe class ImageControlTests
	{
		[Fact]
		public void CreateControlKeepsIdAndRect()
		{
			// parent is never initialized; only its address matters, as a non-null parent
			// argument.
			WindowHandle parent;
			int* rect = stackalloc int[4];
			// Four ints fill the 16 bytes that are cast to NativeBlock16C; index 3 holds 40, which
			// is checked again on the stored rectangle.
			rect[0] = 1; rect[1] = 2; rect[2] = 30; rect[3] = 40;
			WindowHandle* control = ImageControl.CreateControl(&parent, 42, (NativeBlock16C*)rect, null);
			Assert.True(control != null);
			Assert.Equal(Module1.ErrorNone, ImageControl.GetErrorCode());
			Module1.Control created = Module1.Controls.Single(c => c.Handle == (IntPtr)control);
			Assert.Equal(42u, created.Id);
			NativeBlock16C kept = created.Rect;
			// Reading the fourth int of the rectangle kept with the control shows that it matches
			// the caller's data through to its last 4 bytes.
			Assert.Equal(40, ((int*)&kept)[3]);
		}

		[Fact]
		public void CreateControlWithoutParentOrRectFails()
		{
			WindowHandle parent;
			NativeBlock16C rect;
			// A null parent and a null rect each give their own error code, so a caller can tell
			// the two failures apart.
			Assert.True(ImageControl.CreateControl(null, 1, &rect, null) == null);
			Assert.Equal(Module1.ErrorNullParent, ImageControl.GetErrorCode());
			Assert.True(ImageControl.CreateControl(&parent, 1, null, null) == null);
			Assert.Equal(Module1.ErrorNullRect, ImageControl.GetErrorCode());
		}

		[Fact]
		public void GetVersionGivesModuleVersion()
		{
			Assert.Equal(0x0100, ImageControl.GetVersion());
		}

		[Fact]
		public void FilterListsNameImageFormatsUntilFreed()
		{
			string imports = Marshal.PtrToStringAnsi((IntPtr)ImageControl.GetImportFilters());
			string exports = Marshal.PtrToStringAnsi((IntPtr)ImageControl.GetExportFilters());
			Assert.Contains("PNG", imports.Split(';'));
			Assert.Contains("BMP", exports.Split(';'));
			// The first call returns 2 and a repeat call returns 0, so nothing is left to free the
			// second time.
			Assert.Equal(2, ImageControl.FreeAllLibraries());
			Assert.Equal(0, ImageControl.FreeAllLibraries());
		}

		[Fact]
		public void ClipboardGivesFormatsOfKindUntilCleared()
		{
			// Formats are registered per clipboard kind, and kind 3 gets two of them.
			Module1.SetClipboardFormats(3, new ushort[] { 7, 8 });
			ushort* formats = stackalloc ushort[4];
			// The buffer holds four entries, but only the two registered formats are written and
			// counted.
			Assert.Equal(2, ImageControl.GetAvailableClipboardFormats(3, formats, 4));
			Assert.Equal(8, formats[1]);
			Assert.Equal(1, ImageControl.CanPaste(3));
			ImageControl.ClearInternalClipboard();
			Assert.Equal(0, ImageControl.CanPaste(3));
			Assert.Equal(0, ImageControl.GetAvailableClipboardFormats(3, formats, 4));
		}

		[Fact]
		public void ClipboardWritesNoMoreThanBufferSize()
		{
			Module1.SetClipboardFormats(5, new ushort[] { 1, 2, 3 });
			ushort* formats = stackalloc ushort[3];
			// A marker just past the two-entry limit shows that the third registered format is not
			// written beyond the size that was passed.
			formats[2] = 99;
			Assert.Equal(2, ImageControl.GetAvailableClipboardFormats(5, formats, 2));
			Assert.Equal(99, formats[2]);
		}

		[Fact]
		public void CopyHelpersCopyDeclaredSize()
		{
			byte* source = stackalloc byte[32];
			byte* destination = stackalloc byte[32];
			for (int i = 0; i < 32; i++)
			{
				source[i] = (byte)(i + 1);
			}
			// Source byte i holds i+1, so byte 31 reading 32 shows that the copy reaches the end
			// of the 32 bytes.
			MemoryBlock.CopyFrom((MemoryBlock*)destination, (MemoryBlock*)source);
			Assert.Equal(32, destination[31]);
			MemoryBlock.Initialize((MemoryBlock*)destination);
			Assert.Equal(0, destination[31]);
			HeaderBlock.HeaderEntry.CopyFrom((HeaderBlock.HeaderEntry*)destination, (HeaderBlock.HeaderEntry*)source);
			// After Initialize zeroed the buffer, byte 7 becoming 8 and byte 8 staying 0 show that
			// neither the entry copied at offset 0 nor the key copied at offset 4 reaches past
			// byte 7.
			RecordBlock.RecordKey.CopyFrom((RecordBlock.RecordKey*)(destination + 4), (RecordBlock.RecordKey*)(source + 4));
			Assert.Equal(8, destination[7]);
			Assert.Equal(0, destination[8]);
		}

		[Fact]
		public void ModuleRegistersItsCleanupWhenLoaded()
		{
			// Forces Module1's static constructor to run, which is where its handler is expected
			// to join the shared stack.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Module1).TypeHandle);
			Assert.Contains(ShutdownHookStack.Instance.Cast<EventHandler>(), handler => handler.Method.DeclaringType == typeof(Module1));
		}

		[Fact]
		public void HooksRunInReverseOrderWhenDomainUnloads()
		{
			string log = Path.GetTempFileName();
			// Unloading a separate domain fires its hooks without ending the test process;
			// creating domains this way needs .NET Framework.
			AppDomain domain = AppDomain.CreateDomain("hooks", null, AppDomain.CurrentDomain.SetupInformation);
			domain.SetData("log", log);
			// The log path travels through SetData and GetData because the static callback runs
			// inside the other domain and captures nothing.
			domain.DoCallBack(RegisterTwoHooks);
			AppDomain.Unload(domain);
			// Hook 1 was registered first and hook 2 second, so "21" shows last-in first-out
			// order.
			Assert.Equal("21", File.ReadAllText(log));
		}

		/// <summary>
		/// Runs inside the child domain and registers two hooks, each appending its number to the
		/// log.
		/// </summary>
		private static void RegisterTwoHooks()
		{
			string log = (string)AppDomain.CurrentDomain.GetData("log");
			ShutdownHookStack.Instance.Register((sender, e) => File.AppendAllText(log, "1"));
			ShutdownHookStack.Instance.Register((sender, e) => File.AppendAllText(log, "2"));
		}
	}
}
