/*
 * xUnit builds a new instance for every test, so the constructor and Dispose bracket each test.
 * Both delete the same key list, so leftovers from an interrupted run are cleared before a test
 * and one test's values do not reach the next. The protected helpers write and read values and
 * build files carrying a chosen version.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShurikenSupportTool.Tests
{
    /// <summary>
    /// Gives each test a new temporary folder and removes the registry keys the tests write, before
    /// and after each test. The README's test command points Mono's registry at a temporary folder.
    /// </summary>
    public abstract class RegistryTestBase : IDisposable
    {
        /// <summary>
        /// These are the key paths the tests write under; TestKeys removes them through their
        /// common parent.
        /// </summary>
        protected const string TdlKey = @"Software\SHARP\TouchDisplayLink";
        protected const string TdlClientKey = @"Software\SHARP\TouchDisplayLinkClient";
        protected const string CpcpKey = @"Software\SHARP\Cpcp";

        private static readonly string[] TestKeys =
        {
            @"Software\SHARP", @"Software\Pensoft", @"Software\Adobe",
            @"Software\Classes\Word.Application", @"Software\Classes\Excel.Application",
            @"Software\Classes\Powerpoint.Application", @"Software\Classes\CLSID\{Word.Application}",
            @"Software\Classes\CLSID\{Excel.Application}", @"Software\Classes\CLSID\{Powerpoint.Application}"
        };

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, a unique folder name per test.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected RegistryTestBase()
        {
            DeleteTestKeys();
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            DeleteTestKeys();
            Directory.Delete(Folder, true);
        }

        private static void DeleteTestKeys()
        {
            foreach (string key in TestKeys)
            {
                // Passing false makes a missing key a no-op, the usual case, since most tests
                // write only a few keys.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key if it exists, and otherwise creates it with any missing
        /// parents.
        /// </summary>
        protected static void SetMachineValue(string subkey, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subkey))
            {
                key.SetValue(name, value);
            }
        }

        protected static void SetUserValue(string subkey, string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subkey))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Returns the raw value so tests can check its stored type, e.g. int 2 rather than "2".
        /// </summary>
        protected static object GetUserValue(string subkey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subkey))
            {
                return key.GetValue(name);
            }
        }

        /// <summary>
        /// Compiles an empty assembly carrying the given file version to fileName in Folder.
        /// </summary>
        protected string MakeFileWithVersion(string fileName, string version)
        {
            string path = Path.Combine(Folder, fileName);
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = path;
            // The source holds only the file-version attribute, so the output carries that
            // version; CompilerParameters builds a library whatever extension the file name has.
            CompilerResults results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(
                parameters, "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")]");
            // Warnings also land in Errors, so any compiler complaint, such as a malformed
            // version, fails the test here.
            Assert.Empty(results.Errors);
            return path;
        }
    }
}
