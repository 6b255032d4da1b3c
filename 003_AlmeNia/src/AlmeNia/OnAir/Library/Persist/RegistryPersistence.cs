/*
 * Stores optimizer entries and settings in the local machine registry. Each optimizer gets a
 * subkey under OptsKey, and each entry in it is a value whose name and data are both the meta
 * string. Settings are plain name/value pairs under SettingsKey. The working methods return 1 on
 * success and 0 when an exception is caught, and the settings methods also print the exception
 * message.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using AlmeNia.OnAir.Library.Optimizers;

namespace AlmeNia.OnAir.Library.Persist {

    public class RegistryPersistence : Persistence {

        /// <summary>
        /// Both paths are under HKEY_LOCAL_MACHINE. If the process cannot create or open keys
        /// there, the catch blocks turn the failure into 0 or null.
        /// </summary>
        const string OptsKey = @"Software\AlmeNia\OnAir\Optimizers";
        const string SettingsKey= @"Software\AlmeNia\OnAir\Settings";

        public RegistryPersistence() {

        }

        public Tuple<int, string> ReadEntry(string key) {
            // read Meta
            return null;
        }

        public IList<string> ReadEntries(string key) {
            // read Meta list
            return null;
        }

        public int UpsertEntry(string optimizerName, string meta) {
            return 0;
        }
        public int WriteEntry(string optimizerName, string meta) {
            int result = 0;
            try {
                // One subkey an optimizer, one value an entry: what RemoveEntries and RemoveEntry remove.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(string.Format(@"{0}\{1}", OptsKey, optimizerName))) {
                    // Because the name equals the data, writing the same meta twice leaves only
                    // one value.
                    key.SetValue(meta, meta);
                    result = 1;
                }
            }
            catch (Exception) {

            }
            return result;
        }
        public int RemoveEntries(string optimizerName) {
            int result = 0;
            try {
                string subKey = string.Format(@"{0}\{1}", OptsKey, optimizerName);
                // With false as the second argument, a missing subkey raises no exception, so the
                // result is 1 even when nothing existed.
                Registry.LocalMachine.DeleteSubKey(subKey, false);
                result = 1;
            }
            catch (Exception) {

            }
            return result;
        }
        public int RemoveEntry(int itemId) {
            return 0;
        }

        /// <summary>
        /// Deletes the whole subkey of the item's Name, meaning every entry of that optimizer.
        /// </summary>
        public int RemoveEntry(OptItem optitem) {
            return RemoveEntries(optitem.Name);
        }

        /// <summary>
        /// Checks every value and deletes each one whose data text equals meta. The result is 1 if
        /// at least one value matched. A missing subkey gives a null key, and the resulting
        /// exception is caught, giving 0.
        /// </summary>
        public int RemoveEntry(string optName, string meta) {
            int result = 0;
            try {
                string subKey = string.Format(@"{0}\{1}", OptsKey, optName);
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, true)) {
                    var values = key.GetValueNames();
                    foreach (string k in values) {
                        if (key.GetValue(k).ToString().Equals(meta)) {
                            key.DeleteValue(k);
                            result = 1;
                        }
                    }
                }
            }
            catch (Exception) {

            }
            return result;
        }

        public int RemovePrefixEntries(string prefixKey) {
            return 0;
        }

        public int RemovePrefixSettings(string prefixKey) {
            return 0;
        }

        public int WriteSetting(string key, string val) {
            int result = 0;
            try {
                // CreateSubKey opens SettingsKey if it exists or creates it.
                using (RegistryKey rkey = Registry.LocalMachine.CreateSubKey(SettingsKey)) {
                    rkey.SetValue(key, val);
                    result = 1;
                }
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }
        /// <summary>
        /// SetValue already overwrites an existing value, so write and upsert are the same here.
        /// </summary>
        public  int UpsertSetting(string key, string val) {
            return WriteSetting(key, val);
        }
        /// <summary>
        /// Item1 is always 1 here, not a row id. A missing setting returns null, and a missing
        /// SettingsKey also ends in null through the catch.
        /// </summary>
        public Tuple<int, string> ReadSetting(string key) {
            Tuple<int, string> result = null;
            try {
                using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(SettingsKey, true)) {
                    Object oval = rkey.GetValue(key);
                    if (oval != null) {
                        result = new Tuple<int, string>(1, oval.ToString());
                    }
                }
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
            }
            return result;

        }

        public IList<string> ReadPrefixSettings(string prefixKey) {
            return null;
        }
        public int RemoveSetting(string key) {
            int result = 0;
            try {
                using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(SettingsKey, true)) {
                    // DeleteValue throws when the value does not exist, which yields 0.
                    rkey.DeleteValue(key);
                    result = 1;
                }
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
            }
            return result;
        }

        public void Close() {
        }
        public void Init(bool inMemory) {

        }
    }
}
