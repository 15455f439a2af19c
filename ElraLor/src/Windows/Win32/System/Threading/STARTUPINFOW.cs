/*
 * Mirrors the native startup-info layout field for field. CreateProcess reads cb as the struct's
 * size, which NativeProcessProvider sets with sizeof. dwFlags chooses which of the later fields
 * apply, so zeroed fields leave the system's defaults in place.
 */
using global::System;
using global::System.Runtime.CompilerServices;
using global::Windows.Win32;
using global::Windows.Win32.Foundation;

namespace Windows.Win32.System.Threading
{
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
	internal unsafe struct STARTUPINFOW
	{
		internal uint cb;

		internal PWSTR lpReserved;

		internal PWSTR lpDesktop;

		internal PWSTR lpTitle;

		internal uint dwX;

		internal uint dwY;

		internal uint dwXSize;

		internal uint dwYSize;

		internal uint dwXCountChars;

		internal uint dwYCountChars;

		internal uint dwFillAttribute;

		internal STARTUPINFOW_FLAGS dwFlags;

		internal ushort wShowWindow;

		internal ushort cbReserved2;

		internal byte* lpReserved2;

		internal HANDLE hStdInput;

		internal HANDLE hStdOutput;

		internal HANDLE hStdError;
	}
}
