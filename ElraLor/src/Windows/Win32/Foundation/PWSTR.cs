/*
 * The writable form of PCWSTR. It converts implicitly both ways with char* and also to PCWSTR, and
 * it borrows PCWSTR's scanning for Length and ToString.
 */
using global::System;
using global::System.Diagnostics;
using global::System.Runtime.CompilerServices;
using global::Windows.Win32;

namespace Windows.Win32.Foundation
{
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
	internal readonly unsafe struct PWSTR : IEquatable<PWSTR>
	{
		internal readonly char* Value;

		internal PWSTR(char* value)
		{
			Value = value;
		}

		/// <summary>
		/// Converts an IntPtr address to a char pointer without any check.
		/// </summary>
		internal PWSTR(IntPtr value) : this((char*)value)
		{
		}

		public static implicit operator char*(PWSTR value)
		{
			return value.Value;
		}

		public static implicit operator PWSTR(char* value)
		{
			return new PWSTR(value);
		}

		public static bool operator ==(PWSTR left, PWSTR right)
		{
			return left.Value == right.Value;
		}

		public static bool operator !=(PWSTR left, PWSTR right)
		{
			return left.Value != right.Value;
		}

		public bool Equals(PWSTR other) => Value == other.Value;

		public override bool Equals(object? obj) => obj is PWSTR other && Equals(other);

		public override int GetHashCode() => (int)Value;

		public override string? ToString() => new PCWSTR(Value).ToString();

		public static implicit operator PCWSTR(PWSTR value) => new PCWSTR(value.Value);

		/// <summary>
		/// Length excludes the terminator, so AsSpan covers only the text, and writes through that
		/// span change the native buffer in place.
		/// </summary>
		internal int Length => new PCWSTR(Value).Length;

		internal Span<char> AsSpan()
		{
			if (Value == default)
			{
				// A null pointer gives an empty span, so nothing is dereferenced.
				return default;
			}

			return new Span<char>(Value, Length);
		}

		private string DebuggerDisplay => ToString()!;
	}
}
