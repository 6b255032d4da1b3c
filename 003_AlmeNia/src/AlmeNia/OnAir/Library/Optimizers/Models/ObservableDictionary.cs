/*
 * A Dictionary that raises collection-change and Count property-change notifications when entries
 * are set, added, removed or cleared through its own members. Each mutator updates the base
 * dictionary first, then takes the key's position from the current Keys enumeration and raises
 * CollectionChanged. It then raises PropertyChanged for Count whenever the count can have changed.
 * Because these members hide the base ones rather than override them, calls made through a
 * Dictionary or IDictionary reference bypass them and raise no events.
 */
namespace AlmeNia.OnAir.Library.Optimizers.Models;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
{
    public ObservableDictionary()
    {
    }

    public ObservableDictionary(int capacity)
        : base(capacity)
    {
    }

    public ObservableDictionary(IEqualityComparer<TKey> comparer)
        : base(comparer)
    {
    }

    public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
        : base(dictionary)
    {
    }

    public ObservableDictionary(int capacity, IEqualityComparer<TKey> comparer)
        : base(capacity, comparer)
    {
    }

    public ObservableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
        : base(dictionary, comparer)
    {
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public event PropertyChangedEventHandler PropertyChanged;

    public new TValue this[TKey key]
    {
        get { return base[key]; }
        // Setting an existing key raises Replace with the old and new pairs and no Count change;
        // setting a new key raises Add and then Count.
        set
        {
            //If this is a modification
            TValue existing;
            // When the key is missing, existing holds the default of TValue and oldValue goes
            // unused.
            bool keyExists = this.TryGetValue(key, out existing);
            KeyValuePair<TKey, TValue> oldValue = new KeyValuePair<TKey, TValue>(key, existing);

            //Make the modification
            base[key] = value;

            //Trigger changed event
            KeyValuePair<TKey, TValue> newValue = new KeyValuePair<TKey, TValue>(key, value);
            if (keyExists)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newValue, oldValue, this.Keys.ToList().IndexOf(key)));
                return;
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newValue, this.Keys.ToList().IndexOf(key)));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        }
    }

    /// <summary>
    /// A duplicate key is ignored without raising any event, where the base Add would throw.
    /// </summary>
    public new void Add(TKey key, TValue value)
    {
        if (!this.ContainsKey(key))
        {
            KeyValuePair<TKey, TValue> newValue = new KeyValuePair<TKey, TValue>(key, value);
            base.Add(key, value);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newValue, this.Keys.ToList().IndexOf(key)));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        }
    }

    public new bool Remove(TKey key)
    {
        TValue value;
        if (this.TryGetValue(key, out value))
        {
            KeyValuePair<TKey, TValue> oldValue = new KeyValuePair<TKey, TValue>(key, this[key]);
            // The index is taken before the removal, because afterwards the key no longer appears
            // in Keys.
            int index = this.Keys.ToList().IndexOf(key);
            bool removed = base.Remove(key);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldValue, index));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));

            return removed;
        }
        return false;
    }

    /// <summary>
    /// Reset and Count are raised on every call, even when the dictionary was already empty.
    /// </summary>
    public new void Clear()
    {
        base.Clear();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        OnPropertyChanged(new PropertyChangedEventArgs("Count"));
    }

    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        this.CollectionChanged?.Invoke(this, e);
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        this.PropertyChanged?.Invoke(this, e);
    }
}
