/*
 * Native entry point that the engine calls by its export name to start the managed side. It routes
 * the core assembly's native imports through the library handle it is given, then takes the
 * engine's callback table, writes the managed callbacks back through the output pointer, and
 * finally registers the script types found in this assembly.
 */
using Godot;
using System;
using System.Runtime.InteropServices;
using Godot.NativeInterop;
using Godot.Bridge;

namespace GodotPlugins.Game
{
    internal static class Main
    {
        [UnmanagedCallersOnly(EntryPoint = "godotsharp_game_main_init")]
        private static godot_bool InitializeFromGameProject(IntPtr godotDllHandle, IntPtr outManagedCallbacks,
            IntPtr unmanagedCallbacks, int unmanagedCallbacksSize)
        {
            try
            {
                // The resolver is registered before NativeFuncs.Initialize so that imports
                // declared in the core assembly load from the handle the engine passed in.
                DllImportResolver dllImportResolver = new GodotDllImportResolver(godotDllHandle).OnResolveDllImport;

                var coreAssembly = typeof(global::Godot.GodotObject).Assembly;

                NativeLibrary.SetDllImportResolver(coreAssembly, dllImportResolver);

                NativeFuncs.Initialize(unmanagedCallbacks, unmanagedCallbacksSize);

                ManagedCallbacks.Create(outManagedCallbacks);

                ScriptManagerBridge.LookupScriptsInAssembly(typeof(Main).Assembly);

                return godot_bool.True;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return godot_bool.False;
            }
        }
    }
}
