/*
 * Lets the assembly that calls RegistDLL carry its dependency DLLs as embedded resources. Every
 * resource ending in ".dll" is loaded from bytes into a cache keyed by full assembly name. The
 * AssemblyResolve hook answers later failed lookups for those names from the cache. The call has
 * to come before code that needs those dependencies runs, since the handler is consulted only
 * after normal resolution fails.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LogsPolice
{
    static class LoadResourceDll
    {
        //已加载的dll缓存
        static Dictionary<string, Assembly> Dlls = new Dictionary<string, Assembly>();
        /// <summary>
        /// Records which calling assemblies are already registered; only the keys are used, and the
        /// values stay null.
        /// </summary>
        static Dictionary<string, object> Assemblies = new Dictionary<string, object>();

        //解析事件
        static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Parsing the requested name and reading FullName back puts it in the same form as the
            // cache keys.
            var name = new AssemblyName(args.Name).FullName;
            Assembly assembly;
            // A name not in the cache returns null, so other resolvers and normal probing go on.
            if (Dlls.TryGetValue(name, out assembly)) //在缓存中找到dll
            {
                return assembly;
            }
            return null;
        }

        public static void RegistDLL() //注册dll
        {
            // Frame 1 is the method that called RegistDLL, so the resources come from the caller's
            // assembly rather than from this class's own.
            var assembly = new System.Diagnostics.StackTrace(false).GetFrame(1).GetMethod().Module.Assembly;
            // A second call from the same assembly returns here, so the handler is not subscribed
            // twice and the resources are not loaded again.
            if (Assemblies.ContainsKey(assembly.FullName)) return;
            Assemblies.Add(assembly.FullName, null);

            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve; //程序域解析程序引用的一个未知个程序集时
            foreach (var resource in assembly.GetManifestResourceNames())
            {
                if (!resource.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) continue;

                {
                    // Any exception while reading or loading a resource is swallowed, so that
                    // resource is skipped and the loop goes on to the next one.
                    try
                    {
                        Byte[] buffer;
                        using (var stream = assembly.GetManifestResourceStream(resource))
                        {
                            buffer = new Byte[stream.Length];
                            stream.Read(buffer, 0, (int)stream.Length);
                        }

                        var assm = Assembly.Load(buffer);

                        // When two resources share a full name, the first one loaded stays in the
                        // cache.
                        if (Dlls.ContainsKey(assm.FullName)) continue;
                        Dlls[assm.FullName] = assm;//加载dll到缓存

                        continue;
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
