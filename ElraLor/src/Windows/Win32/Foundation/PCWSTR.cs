/*
 * Points at a read-only, null-terminated UTF-16 string and measures or copies it by scanning for
 * the terminating zero.
 */
using global::System;
using global::System.Diagnostics;
using global::System.Runtime.CompilerServices;
using global::Windows.Win32;

namespace Windows.Win32.Foundation
{
	[DebuggerDisplay("{DebuggerDisplay}")]
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
	internal readonly unsafe struct PCWSTR : IEquatable<PCWSTR>
	{
		internal readonly char* Value;

		internal PCWSTR(char* value)
		{
			Value = value;
		}

		public static explicit operator char*(PCWSTR value) => value.Value;

		public static implicit operator PCWSTR(char* value) => new PCWSTR(value);

		public bool Equals(PCWSTR other) => Value == other.Value;

		public override bool Equals(object? obj) => obj is PCWSTR other && Equals(other);

		public override int GetHashCode() => (int)Value;

		internal int Length
		{
			get
			{
				if (Value == null)
				{
					return 0;
				}

				var ptr = Value;
				// Counts chars up to, but not including, the terminator: for "abc" the pointer
				// moves three times, giving 3. The checked cast throws if the count passes
				// int.MaxValue.
				while (*ptr != 0)
				{
					ptr++;
				}

				return checked((int)(ptr - Value));
			}
		}

		/// <summary>
		/// A null pointer yields null rather than an empty string.
		/// </summary>
		public override string? ToString() => Value != null ? new string(Value) : null;

	internal ReadOnlySpan<char> AsSpan()
	{
		if (Value == default)
		{
			return default;
		}

		return new ReadOnlySpan<char>(Value, Length);
	}

	private string DebuggerDisplay => ToString()!;
	}
}
