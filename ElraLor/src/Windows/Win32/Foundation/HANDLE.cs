/*
 * Wraps a native handle as a pointer-sized value with pointer equality and conversions to and from
 * void*, IntPtr and UIntPtr. This lets handles from interop structures be compared and passed back
 * to native calls.
 */
using global::System;
using global::System.Diagnostics;
using global::System.Runtime.CompilerServices;
using global::Windows.Win32;

namespace Windows.Win32.Foundation
{
	[DebuggerDisplay("{Value}")]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
	internal readonly unsafe struct HANDLE : IEquatable<HANDLE>
	{
		internal unsafe readonly void* Value;

		internal unsafe HANDLE(void* value)
		{
			Value = value;
		}

		internal HANDLE(IntPtr value) : this(value.ToPointer())
		{
		}

		internal unsafe static HANDLE Null => default;

		/// <summary>
		/// The null handle is the zero pointer; -1 is not treated as null here, so callers check
		/// for it separately.
		/// </summary>
		internal unsafe bool IsNull => Value == default;

		public static implicit operator void*(HANDLE value) => value.Value;

		public static explicit operator HANDLE(void* value) => new HANDLE(value);

		public static bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;

		public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);

		public unsafe bool Equals(HANDLE other) => Value == other.Value;

		public override bool Equals(object? obj) => obj is HANDLE other && Equals(other);

		/// <summary>
		/// The hash keeps only the pointer's low 32 bits, so distinct handles can share a hash.
		/// </summary>
		public override unsafe int GetHashCode() => (int)Value;

		/// <summary>
		/// Prints the address in hex with a 0x prefix, for example 0x1a4.
		/// </summary>
		public override unsafe string ToString() => $"0x{new IntPtr(Value):x}";

		public static implicit operator IntPtr(HANDLE value) => new IntPtr(value.Value);

		public static explicit operator HANDLE(IntPtr value) => new HANDLE(value.ToPointer());

		public static explicit operator HANDLE(UIntPtr value) => new HANDLE(value.ToPointer());
	}
}
