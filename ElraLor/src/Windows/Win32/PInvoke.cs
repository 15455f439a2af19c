/*
 * Declares Kernel32 imports for CloseHandle and CreateProcessW, plus a managed CreateProcess
 * overload. The overload checks its command line, pins its arguments, calls the raw import, then
 * trims the command-line span to what the call left in it. Both imports set the last error, so
 * callers can read it with Marshal.GetLastWin32Error after a failure.
 */
using global::System;
using global::System.Runtime.InteropServices;
using global::System.Runtime.Versioning;
using global::Windows.Win32.Foundation;
using global::Windows.Win32.Security;
using global::Windows.Win32.System.Threading;

namespace Windows.Win32
{
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.335+0eeee97a70.RR")]
	internal static partial class PInvoke
	{
		/// <summary>
		/// Loading is limited to System32, so a same-named library elsewhere on the search path is
		/// not picked up.
		/// </summary>
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		[SupportedOSPlatform("windows5.0")]
		[DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", ExactSpelling = true, SetLastError = true)]
		internal static extern BOOL CloseHandle(HANDLE hObject);

		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		[SupportedOSPlatform("windows5.1.2600")]
		[DllImport("KERNEL32.dll", EntryPoint = "CreateProcessW", ExactSpelling = true, SetLastError = true)]
		internal static unsafe extern BOOL CreateProcess([Optional] PCWSTR lpApplicationName, [Optional] PWSTR lpCommandLine, [Optional] global::Windows.Win32.Security.SECURITY_ATTRIBUTES* lpProcessAttributes, [Optional] global::Windows.Win32.Security.SECURITY_ATTRIBUTES* lpThreadAttributes, BOOL bInheritHandles, global::Windows.Win32.System.Threading.PROCESS_CREATION_FLAGS dwCreationFlags, [Optional] void* lpEnvironment, [Optional] PCWSTR lpCurrentDirectory, global::Windows.Win32.System.Threading.STARTUPINFOW* lpStartupInfo, global::Windows.Win32.System.Threading.PROCESS_INFORMATION* lpProcessInformation);

		/// <inheritdoc cref="CreateProcess(PCWSTR, PWSTR, SECURITY_ATTRIBUTES*, SECURITY_ATTRIBUTES*, BOOL, PROCESS_CREATION_FLAGS, void*, PCWSTR, STARTUPINFOW*, PROCESS_INFORMATION*)"/>
		[SupportedOSPlatform("windows5.1.2600")]
		internal static unsafe BOOL CreateProcess(string? lpApplicationName, ref Span<char> lpCommandLine, SECURITY_ATTRIBUTES? lpProcessAttributes, SECURITY_ATTRIBUTES? lpThreadAttributes, BOOL bInheritHandles, PROCESS_CREATION_FLAGS dwCreationFlags, void* lpEnvironment, string? lpCurrentDirectory, in STARTUPINFOW lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation)
		{
			// A nonempty command line must end with a null char; an empty span passes this check
			// and reaches the import as a null pointer.
			if (lpCommandLine.Length > 0 && lpCommandLine[lpCommandLine.Length - 1] != '\0')
			{
				throw new ArgumentException("Required to be null terminated.", nameof(lpCommandLine));
			}

			// Pinning keeps every buffer in place while native code uses it. A null string pins as
			// a null pointer, which the import takes as an omitted optional argument.
			fixed (PROCESS_INFORMATION* lpProcessInformationLocal = &lpProcessInformation)
			fixed (STARTUPINFOW* lpStartupInfoLocal = &lpStartupInfo)
			fixed (char* lpCurrentDirectoryLocal = lpCurrentDirectory)
			fixed (char* lpCommandLineLocal = lpCommandLine)
			fixed (char* lpApplicationNameLocal = lpApplicationName)
			{
				// Optional structs are copied to locals so that their addresses can be taken; when
				// no value is given, a null pointer is passed instead.
				SECURITY_ATTRIBUTES lpProcessAttributesLocal = lpProcessAttributes ?? default;
				SECURITY_ATTRIBUTES lpThreadAttributesLocal = lpThreadAttributes ?? default;
				BOOL result = CreateProcess(lpApplicationNameLocal, new PWSTR(lpCommandLineLocal), lpProcessAttributes.HasValue ? &lpProcessAttributesLocal : null, lpThreadAttributes.HasValue ? &lpThreadAttributesLocal : null, bInheritHandles, dwCreationFlags, lpEnvironment, lpCurrentDirectoryLocal, lpStartupInfoLocal, lpProcessInformationLocal);
				// The call may write into the command-line buffer, so the span is cut at the first
				// null: "a.exe" -x with its terminator is 11 chars and becomes 10.
				lpCommandLine = lpCommandLine.Slice(0, lpCommandLineLocal is null ? 0 : new PWSTR(lpCommandLineLocal).Length);
				return result;
			}
		}
	}
}
