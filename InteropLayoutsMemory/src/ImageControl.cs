/*
 * Declares fixed-size opaque value types for native memory layouts, a public ImageControl class
 * whose static methods hand their arguments straight to Module1 and return its results, and a
 * registry that runs handlers when the application domain unloads or the process exits. Each
 * layout struct holds one small private field but reserves the whole byte count named in its
 * StructLayout Size, so a pointer to it spans that many bytes. Register and the shutdown callback
 * share one lock object, so a push from another thread waits until a running shutdown pass ends.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
namespace Interop.Layouts.Memory
{
	/// <summary>
	/// 32 bytes are reserved, of which the long field covers only the first 8. Both helpers take
	/// raw pointers and pass them to Module1 unchanged, with no null check here.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct MemoryBlock
	{
		private long data;
		[SpecialName]
		public unsafe static void CopyFrom(MemoryBlock* destination, MemoryBlock* source)
		{
			Module1.Copy(destination, source);
		}
		[SpecialName]
		public unsafe static void Initialize(MemoryBlock* block)
		{
			Module1.Initialize(block);
		}
	}
}
namespace Interop.Layouts.Header
{
	/// <summary>
	/// Reserves 24 bytes behind an 8-byte field; the nested HeaderEntry is exactly 4 bytes, all
	/// covered by its int.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct HeaderBlock
	{
		private long data;
		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		[CLSCompliant(false)]
		public struct HeaderEntry
		{
			private int data;
			[SpecialName]
			public unsafe static void CopyFrom(HeaderEntry* destination, HeaderEntry* source)
			{
				Module1.Copy(destination, source);
			}
		}
	}
}
namespace Interop.Layouts.Records
{
	/// <summary>
	/// The largest layout here, 1000 bytes behind an 8-byte field. RecordKey and RecordTag are 4
	/// bytes each, and only RecordKey has a copy helper.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1000)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct RecordBlock
	{
		private long data;
		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[CLSCompliant(false)]
		[NativeCppClass]
		public struct RecordKey
		{
			private int data;
			[SpecialName]
			public unsafe static void CopyFrom(RecordKey* destination, RecordKey* source)
			{
				Module1.Copy(destination, source);
			}
		}
		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[CLSCompliant(false)]
		[NativeCppClass]
		public struct RecordTag
		{
			private int data;
		}
	}
}
namespace NorvoZo
{
	/// <summary>
	/// Holds no state; each method makes one Module1 call, so return values, error codes and
	/// pointer ownership follow whatever Module1 does.
	/// </summary>
	public class ImageControl
	{
		/// <summary>
		/// All four pointers go through unchanged, and the returned WindowHandle pointer comes back
		/// as is; nothing here checks for null.
		/// </summary>
		public static unsafe WindowHandle* CreateControl(WindowHandle* hwndParent, uint uiId, NativeBlock16C* lprWnd, ExtraParameters* lpExParams)
		{
			return Module1.CreateControl(hwndParent, uiId, lprWnd, lpExParams);
		}
		public static int FreeAllLibraries()
		{
			return Module1.FreeAllLibraries();
		}
		public static int GetErrorCode()
		{
			return Module1.GetErrorCode();
		}
		public static int GetVersion()
		{
			return Module1.GetVersion();
		}
		public static unsafe void* GetImportFilters()
		{
			return Module1.GetImportFilters();
		}
		public static unsafe void* GetExportFilters()
		{
			return Module1.GetExportFilters();
		}
		/// <summary>
		/// The caller's buffer pointer and the size value are passed together without any check
		/// that the buffer really holds that many entries.
		/// </summary>
		public static unsafe ushort GetAvailableClipboardFormats(ushort wKindOfClipboard, ushort* arFormats, ushort wArraySize)
		{
			return Module1.GetAvailableClipboardFormats(wKindOfClipboard, arFormats, wArraySize);
		}
		public static int CanPaste(ushort wKindOfClipboard)
		{
			return Module1.CanPaste(wKindOfClipboard);
		}
		public static void ClearInternalClipboard()
		{
			Module1.ClearInternalClipboard();
		}
	}
}
namespace Interop.Runtime.Hosting
{
	/// <summary>
	/// Marked Serializable and given the protected constructor below, so it can be rebuilt when
	/// serialized.
	/// </summary>
	[Serializable]
	internal class NestedLoadException : Exception
	{
		public const string NestedFailureMessage = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
		/// <summary>
		/// The runtime calls this constructor to rebuild the exception from serialized data;
		/// without it, deserializing would fail.
		/// </summary>
		protected NestedLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
		public NestedLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}
		public NestedLoadException(string message) : base(message)
		{
		}
	}
	/// <summary>
	/// Process-wide registry of EventHandler callbacks; there is one instance, and the private
	/// constructor ties it to shutdown events.
	/// </summary>
	internal class ShutdownHookStack : System.Collections.Stack
	{
		/// <summary>
		/// Field initializers run in textual order, so this lock exists before Instance is built
		/// and before any call to Register.
		/// </summary>
		private static object syncLock = new object();
		/// <summary>
		/// Creating this instance runs the private constructor, which subscribes to shutdown
		/// events, so the hooks are live once the type is first used.
		/// </summary>
		internal static ShutdownHookStack Instance = new ShutdownHookStack();
		[SecuritySafeCritical]
		internal void Register(EventHandler handler)
		{
			// Monitor.Enter sets this to true only once the lock is held, so the finally block
			// releases only a lock that was actually taken.
			bool lockTaken = false;
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(syncLock, ref lockTaken);
				// Prepares the handler in advance so that it can run inside the constrained region
				// at shutdown without needing preparation then.
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncLock);
				}
			}
		}
		/// <summary>
		/// An explicit static constructor, even empty, makes the static initializers run at the
		/// type's first use instead of at a time the runtime picks.
		/// </summary>
		[SecurityCritical]
		static ShutdownHookStack()
		{
		}
		[SecuritySafeCritical]
		private ShutdownHookStack()
		{
			// One delegate is added to both events, so OnShutdown runs for whichever of them is
			// raised.
			EventHandler handler = this.OnShutdown;
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}
		[SecurityCritical]
		[PrePrepareMethod]
		private void OnShutdown(object sender, EventArgs e)
		{
			bool lockTaken = false;
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(syncLock, ref lockTaken);
				// A Stack enumerates from the top, so handlers run in reverse order of
				// registration: register A then B, and B runs before A. Nothing is popped, so each
				// shutdown event raised runs every handler again.
				System.Collections.IEnumerator enumerator = this.GetEnumerator();
				try
				{
					// If a handler throws, the handlers after it are not called; the finally
					// blocks still dispose the enumerator and release the lock.
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current)(sender, e);
					}
				}
				finally
				{
					// The cast tests whether the enumerator implements IDisposable and disposes it
					// only when it does.
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(syncLock);
				}
			}
		}
	}
}
/// <summary>
/// These three layouts are 8 bytes each, all filled by the long field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IUnknown
{
	private long data;
}
/// <summary>
/// From here on, each layout's size comes only from its Size value, whatever the type of its single
/// field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct NativeBlock32A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock24A
{
	private long data;
}
/// <summary>
/// 36 bytes behind a 4-byte int, so 32 bytes are reachable only through pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock36A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct NativeBlock36B
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock36C
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeBlock28A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeBlock20A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 284)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock284A
{
	private int data;
}
/// <summary>
/// The size 43 is not a multiple of the long field's 8 bytes; the remaining 35 bytes are reserved
/// after the field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 43)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock43A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 33)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock33A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock16A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock47A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct NativeBlock24B
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 49)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock49A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8B
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8C
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct NativeBlock24C
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8D
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8E
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8F
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8G
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 80)]
[NativeCppClass]
internal struct NativeBlock80A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock40A
{
	private int data;
}
/// <summary>
/// The 4-byte layouts are filled exactly by their int field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBlock4A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock16B
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct NativeBlock24D
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBlock4B
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8H
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBlock4C
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBlock4D
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeBlock20B
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeBlock28B
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeBlock20C
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBlock4E
{
	private int data;
}
/// <summary>
/// The native window handle. Public, as NativeBlock16C is, because CreateControl takes and returns
/// pointers to it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
public struct WindowHandle
{
	private int data;
}
/// <summary>
/// The block of extra parameters that CreateControl passes on. Public for the same reason.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
public struct ExtraParameters
{
	private int data;
}
/// <summary>
/// Public because ImageControl.CreateControl takes a pointer to it as lprWnd; 16 bytes behind a
/// 4-byte field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[UnsafeValueType]
[NativeCppClass]
public struct NativeBlock16C
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 51)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock51A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 42)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock42A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct NativeBlock32B
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
internal struct NativeBlock48A
{
	private long data;
}
/// <summary>
/// Holds a 2-byte short field yet reserves 18 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 18)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock18A
{
	private short data;
}
[StructLayout(LayoutKind.Sequential, Size = 44)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock44A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBlock4F
{
	private int data;
}
/// <summary>
/// 14 bytes behind a 2-byte short field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 14)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock14A
{
	private short data;
}
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct NativeBlock32C
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct NativeBlock40B
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock40C
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBlock4G
{
	private int data;
}
/// <summary>
/// 73 bytes, an odd size, behind an 8-byte long field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 73)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock73A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct NativeBlock24E
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 52)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock52A
{
	private long data;
}
[StructLayout(LayoutKind.Sequential, Size = 12)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock12A
{
	private int data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeBlock8I
{
	private long data;
}
/// <summary>
/// 67 bytes behind an 8-byte long field, the last of these opaque layouts.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 67)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock67A
{
	private long data;
}
