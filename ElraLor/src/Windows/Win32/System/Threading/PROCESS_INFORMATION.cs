/*
 * Receives the new process and thread handles and ids; the caller must close both handles.
 */
namespace Windows.Win32.System.Threading
{
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
	internal struct PROCESS_INFORMATION
	{
		internal Foundation.HANDLE hProcess;

		internal Foundation.HANDLE hThread;

		internal uint dwProcessId;

		internal uint dwThreadId;
	}
}
