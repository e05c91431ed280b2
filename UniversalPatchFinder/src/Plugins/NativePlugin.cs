/*
 * Loads a native module by path in the constructor, which throws DllNotFoundException when
 * LoadLibrary returns no handle. Init, Scan and Release each look up the export of their own name
 * on every call. They call it cdecl with UTF-16 strings, passing the context's path and a callback
 * that adds key/value pairs to that context's tags. Close frees the module and zeroes the handle,
 * so calling it twice does nothing more.
 */
using System;
using System.Runtime.InteropServices;
using UPFPlugin;

namespace UniversalPatchFinder.Plugins
{
    /// <summary>
    /// A plug-in module of native code. Init, Scan and Release call the module's exports of those
    /// names with the file's full path and a callback through which the module creates its tags.
    /// </summary>
    public class NativePlugin : IUPFPlugin
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate void CreateTagCallback(string key, string value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate void PluginProc(string fullpath, CreateTagCallback createTag);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        private IntPtr module;

        public NativePlugin(string filename)
        {
            module = LoadLibrary(filename);
            if (module == IntPtr.Zero)
                throw new DllNotFoundException(filename);
        }

        public void Init(UPFContext ctx)
        {
            Call("Init", ctx);
        }

        public void Scan(UPFContext ctx)
        {
            Call("Scan", ctx);
        }

        public void Release(UPFContext ctx)
        {
            Call("Release", ctx);
        }

        private void Call(string export, UPFContext ctx)
        {
            // When the module lacks the export, GetProcAddress returns zero and
            // GetDelegateForFunctionPointer throws ArgumentNullException.
            PluginProc proc = (PluginProc)Marshal.GetDelegateForFunctionPointer(GetProcAddress(module, export), typeof(PluginProc));
            // The callback delegate is only referenced for the length of this call, so the module
            // may use it only while the export is running.
            proc(ctx.Fullpath, ctx.CreateTagWithoutType);
        }

        public void Close()
        {
            if (module != IntPtr.Zero)
            {
                FreeLibrary(module);
                module = IntPtr.Zero;
            }
        }
    }
}
