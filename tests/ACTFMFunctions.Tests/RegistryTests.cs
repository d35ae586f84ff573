/*
 * Checks the Registry helper's per-user reads and writes, plus its reads of machine-wide values
 * and subkeys. Each test instance uses its own random per-user key, which Dispose deletes, so
 * values never pass between tests. The machine-wide tests first create an ActFramework, which
 * writes the host install key those reads depend on.
 */
using System;
using Act.Framework;
using Xunit;

namespace ACTFMFunctions.Tests
{
    // Per-user and machine settings, in the registry Mono keeps in files.
    public class RegistryTests : IDisposable
    {
        // A key of this run's own, removed afterwards.
        private readonly string userKey = "Software\\ACTFMFunctionsTests\\" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Passing false keeps the delete from throwing when a test never created the key.
        /// </summary>
        public void Dispose() => Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(userKey, false);

        [Fact]
        public void PerUserSettingWrittenAfterAFirstReadIsKept()
        {
            // The first read finds no value and returns the default. The later write must replace
            // it, which is checked through the helper and then directly through Microsoft.Win32.
            Assert.Equal("Blue", Registry.GetRegistry(userKey, "Theme", "Blue"));
            Registry.SetRegistry(userKey, "Theme", "Dark");
            Assert.Equal("Dark", Registry.GetRegistry(userKey, "Theme", "Blue"));
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(userKey))
                Assert.Equal("Dark", key.GetValue("Theme"));
        }

        [Fact]
        public void PerUserSettingWrittenWithoutAFirstReadIsKept()
        {
            // A write with no earlier read must create the key itself.
            Registry.SetRegistry(userKey, "Theme", "Dark");
            Assert.Equal("Dark", Registry.GetRegistry(userKey, "Theme", "Blue"));
        }

        [Fact]
        public void MachineSettingsAreReadFromTheHostsInstallKey()
        {
            var framework = new ActFramework("TestDB", "Chris Huffman");
            // The updater key's LastAppliedUpdateVersion holds the database's schema version.
            Assert.Equal(framework.ActDatabase.SchemaVersion, Registry.GetRegistryHKLM("Software\\ACT\\ACT7Updater", "LastAppliedUpdateVersion", ""));
            // Key names compare ignoring case; Mono keeps them in lower case.
            Assert.Contains(Registry.GetSubKeysHKLM("Software\\ACT"), name => string.Equals(name, "ACT7Updater", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void MissingKeysAndValuesGiveTheDefault()
        {
            new ActFramework("TestDB", "Chris Huffman"); // the host's install key exists
            // A missing value under an existing key gives the default, and so does a missing key.
            // GetSubKeysHKLM gives null for a missing key.
            Assert.Equal("none", Registry.GetRegistryHKLM("Software\\ACT\\ACT7Updater", "NoSuchValue", "none"));
            Assert.Equal("none", Registry.GetRegistryHKLM(userKey, "LastAppliedUpdateVersion", "none"));
            Assert.Null(Registry.GetSubKeysHKLM(userKey));
            Assert.Equal("7", Registry.GetRegistry(userKey, "NoSuchValue", "7"));
        }
    }
}
