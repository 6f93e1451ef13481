/*
 * Checks that after RegistDLL, an assembly with no file in the base directory still loads by its
 * full name, while a name no resource carries still fails with FileNotFoundException.
 */
using System;
using System.IO;
using System.Reflection;
using LogsPolice;
using Xunit;

namespace LogsPolice.Tests
{
    public class LoadResourceDllTests
    {
        [Fact]
        public void AnAssemblyCarriedAsAResourceLoadsByName()
        {
            string name = "Newtonsoft.Json.Bson, Version=1.0.0.0, Culture=neutral, PublicKeyToken=30ad4fe6b2a6aeed";
            // Makes sure the load below can't be served from disk.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Newtonsoft.Json.Bson.dll")));

            LoadResourceDll.RegistDLL();

            Assert.Equal(name, Assembly.Load(name).FullName);
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("NotCarried, Version=1.0.0.0"));
        }
    }
}
