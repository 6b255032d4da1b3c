/*
 * Storage contract with two key spaces: entries keyed by optimizer name that carry a meta string,
 * and key/value settings. Init opens the store, optionally in memory, and Close ends it. Each key
 * space has write, upsert, read and removal calls by exact key or by key prefix, and entries can
 * also be removed by id, by OptItem or by name and meta.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using AlmeNia.OnAir.Library.Optimizers;

namespace AlmeNia.OnAir.Library.Persist
{
    public interface Persistence
    {
        void Init(bool inMemory = false);
        void Close();
        Tuple<int, String> ReadEntry(string key);
        IList<string> ReadEntries(string key);
        int WriteEntry(string optimizerName, string meta);
        int UpsertEntry(string optimizerName, string meta);
        int RemoveEntries(string optimizerName);
        int RemoveEntry(int itemId);
        int RemoveEntry(OptItem optitem);
        int RemoveEntry(string optName, string meta);
        int RemovePrefixEntries(string prefixKey);

        //Setting keys and values
        int WriteSetting(string key, string val);
        int UpsertSetting(string key, string val);
        Tuple<int, String> ReadSetting(string key);
        IList<string> ReadPrefixSettings(string prefixKey);
        int RemoveSetting(string key);
        int RemovePrefixSettings(string prefixKey);
    }

}
