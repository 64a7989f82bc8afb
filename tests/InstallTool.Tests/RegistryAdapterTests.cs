/*
 * Checks RegistryAdapter's writes, reads, listings and deletes against real keys of the current
 * user, each test under its own GUID-named key below one root. It compares the overloads that take
 * an explicit root and path with those that use the default root. Missing keys and values must
 * give null or empty results rather than exceptions.
 */
using System;
using System.Linq;
using DorteRo;
using Microsoft.Win32;
using Xunit;

namespace InstallTool.Tests
{
    /// <summary>
    /// Runs against the current user's Mono registry under a key of its own, removed afterwards.
    /// One class, so the tests that change the shared default root never run side by side.
    /// </summary>
    public class RegistryAdapterTests : IDisposable
    {
        const string Root = "InstallToolTests";
        /// <summary>
        /// Unique for each test instance, so tests never see each other's values. Every such key
        /// sits under Root, so Dispose removes them all in one call.
        /// </summary>
        readonly string path = Root + "\\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // SetDefaultRoot is static state. This restores the value that
            // OverloadsWithoutRootUseDefaultRoot relies on at its start.
            RegistryAdapter.SetDefaultRoot(RegistryAdapter.CurrentUser, "DorteRo\\Temp");
            // false: no exception when Root was never created.
            Registry.CurrentUser.DeleteSubKeyTree(Root, false);
        }

        [Fact]
        public void WritesAndReadsBackWithRootAndPath()
        {
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path, "name", "text");
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path, "count", 42);

            Assert.Equal("text", RegistryAdapter.Read(RegistryAdapter.CurrentUser, path, "name"));
            // An int comes back boxed as an int, and ReadString formats it as "42".
            Assert.Equal(42, RegistryAdapter.Read(RegistryAdapter.CurrentUser, path, "count"));
            Assert.Equal("42", RegistryAdapter.ReadString(RegistryAdapter.CurrentUser, path, "count"));
            // Writing an int stores a DWORD, not a string.
            using (var key = Registry.CurrentUser.OpenSubKey(path))
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("count"));
        }

        [Fact]
        public void OverloadsWithoutRootUseDefaultRoot()
        {
            // The first half writes into the real default root, so it records whether DorteRo
            // existed and afterwards deletes it only if the test created it.
            bool hadDefault = Registry.CurrentUser.OpenSubKey("DorteRo") != null;
            RegistryAdapter.Write("InstallToolTests", "first");
            // Reading back through the explicit root and path shows that the default root is
            // CurrentUser with DorteRo\Temp.
            Assert.Equal("first", RegistryAdapter.ReadString(RegistryAdapter.CurrentUser, "DorteRo\\Temp", "InstallToolTests"));
            RegistryAdapter.Delete("InstallToolTests");
            if (!hadDefault)
                Registry.CurrentUser.DeleteSubKeyTree("DorteRo", false);

            // Changing the default root here is undone by Dispose.
            RegistryAdapter.SetDefaultRoot(RegistryAdapter.CurrentUser, path);
            RegistryAdapter.Write("name", "text");
            RegistryAdapter.Write("count", 7);
            Assert.Equal("text", RegistryAdapter.ReadString("name"));
            Assert.Equal(7, RegistryAdapter.Read("count"));
            Assert.Equal("text", RegistryAdapter.ReadString(RegistryAdapter.CurrentUser, path, "name"));
        }

        [Fact]
        public void ListsSubKeysAndValues()
        {
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path + "\\one", "a", "1");
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path + "\\two", "a", "2");
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path, "name", "text");
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path, "count", 5);

            var subKeys = RegistryAdapter.ListSubKey(RegistryAdapter.CurrentUser, path);
            // Only direct children are listed, and their order is not relied on, hence the sort
            // before comparing.
            Assert.Equal(new[] { "one", "two" }, subKeys.OrderBy(k => k));
            var values = RegistryAdapter.ListValues(RegistryAdapter.CurrentUser, path);
            // Each KeyValue gives its name and value. The DWORD 5 prints as "5", and sorting puts
            // count before name.
            Assert.Equal(new[] { "count=5", "name=text" }, values.Select(v => v.key + "=" + v.value).OrderBy(v => v));
        }

        [Fact]
        public void DeletedValueReadsAsEmpty()
        {
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path, "name", "text");
            RegistryAdapter.Delete(RegistryAdapter.CurrentUser, path, "name");

            // After a delete, the two reads differ: ReadString gives "" while Read gives null.
            Assert.Equal("", RegistryAdapter.ReadString(RegistryAdapter.CurrentUser, path, "name"));
            Assert.Null(RegistryAdapter.Read(RegistryAdapter.CurrentUser, path, "name"));
        }

        [Fact]
        public void MissingKeyOrValueGivesEmptyResults()
        {
            string missing = path + "\\missing";
            RegistryAdapter.Write(RegistryAdapter.CurrentUser, path, "name", "text");

            // A missing key and a missing value are treated alike. None of these calls throws, and
            // the lists come back empty, not null.
            Assert.Null(RegistryAdapter.Read(RegistryAdapter.CurrentUser, missing, "name"));
            Assert.Null(RegistryAdapter.Read(RegistryAdapter.CurrentUser, path, "other"));
            Assert.Equal("", RegistryAdapter.ReadString(RegistryAdapter.CurrentUser, missing, "name"));
            Assert.Empty(RegistryAdapter.ListSubKey(RegistryAdapter.CurrentUser, missing));
            Assert.Empty(RegistryAdapter.ListValues(RegistryAdapter.CurrentUser, missing));
        }
    }
}
