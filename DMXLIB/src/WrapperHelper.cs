/*
 * Loads native DLLs through kernel32. Load first tries the name as given. If that returns a null
 * handle, it retries in the directory of the assembly found by GetKernelAssemblyPath.
 * GetProcAddress and FreeLibrary are public so callers can resolve exports and release the handle.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using DMXLIB.I18N;

namespace DMXLIB
{
	public static class WrapperHelper
	{
		#region Win32API Import

		[DllImport("kernel32.dll")]
		static extern IntPtr LoadLibrary(string dllToLoad);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

		[DllImport("kernel32.dll")]
		public static extern bool FreeLibrary(IntPtr hModule);

		#endregion /* Win32API Import */

		public static IntPtr Load(String dllToLoad)
		{
			var module = LoadLibrary(dllToLoad);
			if (module == IntPtr.Zero)
			{
				var kernelPath = GetKernelAssemblyPath();
				if (kernelPath != null)
					module = LoadLibrary(Path.Combine(Path.GetDirectoryName(kernelPath), dllToLoad));
			}
			return module;
		}

		public static string GetKernelAssemblyPath()
		{
			// SingleOrDefault returns null when no assembly matches and throws when more than one
			// matches.
			var a = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(c => c.FullName.StartsWith("Lumos"));
			if (a == null)
				return null;
			else
				return Path.GetFullPath(new Uri(a.CodeBase).LocalPath);
		}
	}
}
