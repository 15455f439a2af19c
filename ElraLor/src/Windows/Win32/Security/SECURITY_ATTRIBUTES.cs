/*
 * Mirrors the native security-attributes layout field for field, so that CreateProcess can receive
 * a pointer to it.
 */
using global::System.Runtime.CompilerServices;
using global::Windows.Win32;
using global::Windows.Win32.Foundation;

namespace Windows.Win32.Security
{
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
	internal unsafe struct SECURITY_ATTRIBUTES
	{
		internal uint nLength;

		internal void* lpSecurityDescriptor;

		internal BOOL bInheritHandle;
	}
}
