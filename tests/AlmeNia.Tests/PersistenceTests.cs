/*
 * Checks the two persistence back ends. The database store from Setup holds entries, where one key
 * may hold many values, and settings, where one key holds one value that upsert replaces under the
 * same id. RegistryPersistence keeps entries as value names under a subkey per optimizer. Each
 * remove method is checked by the count it returns.
 */
using AlmeNia.OnAir.Library.Persist;
using Microsoft.Win32;
using System.Linq;
using Xunit;

namespace AlmeNia.Tests
{
    public class PersistenceTests
    {
        [Fact]
        public void EntriesAreWrittenReadAndRemoved()
        {
            var db = Setup.Persistence;
            var first = db.WriteEntry("PTest", "a");
            db.WriteEntry("PTest", "b");
            db.WriteEntry("PTest:x", "c");
            Assert.Equal(new[] { "a", "b" }, db.ReadEntries("PTest").OrderBy(s => s));
            // Item1 of ReadEntry is the id that WriteEntry returned, and the test expects the
            // first entry written under the key.
            Assert.Equal(first, db.ReadEntry("PTest").Item1);

            Assert.Equal(1, db.RemoveEntry("PTest", "b"));
            Assert.Equal(new[] { "a" }, db.ReadEntries("PTest"));
            Assert.Equal(1, db.RemoveEntry(first));
            Assert.Empty(db.ReadEntries("PTest"));

            var id = db.UpsertEntry("PTest:y", "1");
            Assert.Equal(id, db.UpsertEntry("PTest:y", "2"));
            Assert.Equal("2", db.ReadEntry("PTest:y").Item2);

            // Only "PTest:x" and "PTest:y" remain by now, and both start with "PTest", so the
            // prefix removal counts 2.
            Assert.Equal(2, db.RemovePrefixEntries("PTest"));
            Assert.Null(db.ReadEntry("PTest:x"));
        }

        [Fact]
        public void RegistryEntriesAreWrittenAndRemoved()
        {
            const string key = @"Software\AlmeNia\OnAir\Optimizers\RTest";
            var reg = new RegistryPersistence();
            // Deleting the product's tree under HKLM starts the registry counts from nothing, and
            // writing to HKLM needs administrator rights.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\AlmeNia\OnAir", false);
            Assert.Equal(1, reg.WriteEntry("RTest", "a"));
            Assert.Equal(1, reg.WriteEntry("RTest", "b"));
            Assert.Equal(1, reg.RemoveEntry("RTest", "a"));
            Assert.Equal(new[] { "b" }, Registry.LocalMachine.OpenSubKey(key).GetValueNames());
            // Removing the entries deletes the whole subkey, which counts as 1.
            Assert.Equal(1, reg.RemoveEntries("RTest"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(key));
            Assert.Equal(1, reg.UpsertSetting("RTest", "x"));
            Assert.Equal("x", reg.ReadSetting("RTest").Item2);
        }

        [Fact]
        public void SettingsAreUpsertedAndRemovedByPrefix()
        {
            var db = Setup.Persistence;
            var id = db.UpsertSetting("STest-a", "x");
            Assert.Equal(id, db.UpsertSetting("STest-a", "y"));
            Assert.Equal("y", db.ReadSetting("STest-a").Item2);
            db.WriteSetting("STest-b", "z");
            db.WriteSetting("Other", "z");

            Assert.Equal(new[] { "STest-a", "STest-b" }, db.ReadPrefixSettings("STest-").OrderBy(s => s));
            Assert.Equal(1, db.RemoveSetting("STest-b"));
            // Only "STest-a" is left under the prefix, so the count is 1, and "Other" does not
            // match the prefix.
            Assert.Equal(1, db.RemovePrefixSettings("STest-"));
            Assert.Empty(db.ReadPrefixSettings("STest-"));
            Assert.Equal("z", db.ReadSetting("Other").Item2);
        }
    }
}
