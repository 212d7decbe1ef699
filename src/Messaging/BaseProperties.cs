/*
 * Keeps named property values in two dictionaries, a plain map and a reference map, for subclasses
 * that expose them as typed properties. Every read and write takes the one lock behind
 * InternalLock. Lookups try the plain map first and fall back to the reference map. Values set
 * through SetCCSMPProperty sit in the plain map under a prefixed key, and Collapse folds them back
 * under their bare names. Equals locks both instances together before comparing both maps.
 * GetHashCode sums per-entry hashes, so map order does not matter.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging.Native;
using BrireRen.Talvovio.Utils.Types;
using System.Threading;

namespace BrireRen.Talvovio.Messaging
{
  /// <summary>A BaseProperties class, all clases that hold talvovio properties inherit from.</summary>
  [Serializable]
  public abstract class BaseProperties : IProperties, ICloneable
  {
    protected internal void SetReferencePropertyValue(string key, object value)
    {
      lock (this.InternalLock)
      {
        this.m_referenceMap[key] = value;
      }
    }

    protected internal void SetPropertyValue(string key, object value)
    {
      lock (this.InternalLock)
      {
        this.m_map[key] = value;
      }
    }

    protected internal object GetPropertyValue(string key)
    {
      lock (this.InternalLock)
      {
        try
        {
          // The plain map wins: a key set in both maps returns the plain value. A key in neither
          // returns null, so a caller cannot tell a missing key from a stored null.
          if (!this.m_map.ContainsKey(key))
          {
            return this.m_referenceMap.ContainsKey(key) ? this.m_referenceMap[key] : null;
          }

          return this.m_map[key];
        }
        catch (KeyNotFoundException)
        {
          return null;
        }
      }
    }

    protected internal bool RemoveProperty(string key)
    {
      if (string.IsNullOrEmpty(key))
      {
        return false;
      }

      lock (this.InternalLock)
      {
        // Only one map is changed per call, so a key held in both maps loses just its plain-map
        // entry and stays readable from the reference map.
        if (this.m_map.ContainsKey(key))
        {
          return this.m_map.Remove(key);
        }

        if (this.m_referenceMap.ContainsKey(key))
        {
          return this.m_referenceMap.Remove(key);
        }

        return false;
      }
    }

    internal const string EMPTY_STR = "";
    internal const string CCSMP_PREFIX = "__C__";

    public void SetCCSMPProperty(string key, string value)
    {
      lock (this.InternalLock)
      {
        // A null value deletes the prefixed entry instead of storing null, and removing an absent
        // key does nothing.
        if (value == null)
        {
          this.m_map.Remove(BaseProperties.CCSMP_PREFIX + key);
          return;
        }

        this.m_map[BaseProperties.CCSMP_PREFIX + key] = value;
      }
    }

    /// <summary>Returns the set of property names.</summary>
    internal string[] GetPropertyNames()
    {
      lock (this.InternalLock)
      {
        var names = new List<string>(this.m_map.Keys);
        if (this.m_referenceMap != null)
        {
          foreach (var key in this.m_referenceMap.Keys)
          {
            names.Add(key);
          }
        }

        var idx = 0;
        var result = new string[names.Count];
        foreach (var name in names)
        {
          result[idx++] = name;
        }

        return result;
      }
    }

    /// <summary>Get the property count.</summary>
    public int Count
    {
      get
      {
        lock (this.InternalLock)
        {
          var ret = this.m_map.Count;
          var rcnt = this.m_referenceMap?.Count;
          return (ret + rcnt) ?? 0;
        }
      }
    }

    public void Clear()
    {
      lock (this.InternalLock)
      {
        this.m_map.Clear();
        this.m_referenceMap?.Clear();
      }
    }

    public virtual object Clone()
    {
      lock (this.InternalLock)
      {
        // The lock is held for the whole copy so no writer can change the maps partway through.
        return Utilities.DeepCopy(this);
      }
    }

    internal object InternalLock => this.m_mapLock;

    /// <summary>
    /// Both dictionaries are guarded by m_mapLock, which InternalLock exposes, and every access in
    /// this class takes it.
    /// </summary>
    readonly IDictionary<string, object> m_map = new Dictionary<string, object>();
    readonly object m_mapLock = new object();
    IDictionary<string, object> m_referenceMap = new SerializableReferenceDictionary<string, object>();

    //Ensures a lock is held on both objects and releases them when in dead-lock.
    void DualLock(object obj1, object obj2)
    {
      // DualExit exits only once when both objects are the same, so the lock is entered only once
      // here as well.
      if (obj1 == obj2)
      {
        Monitor.Enter(obj1);
        return;
      }
      while (true)
      {
        // Waiting on the second lock while holding the first could deadlock when two threads run
        // a.Equals(b) and b.Equals(a) at once. So a failed TryEnter releases the first lock, and
        // the loop retries after 1 ms.
        if (Monitor.TryEnter(obj1))
        {
          var locked = false;
          try
          {
            locked = Monitor.TryEnter(obj2);
          }
          catch
          {
            Monitor.Exit(obj1);
            throw;
          }
          if (locked)
          {
            break;
          }
          Monitor.Exit(obj1);
        }
        Thread.Sleep(1);
      }
    }

    //Releases a lock being held on both objects.
    void DualExit(object obj1, object obj2)
    {
      Monitor.Exit(obj2);
      if (obj1 != obj2)
      {
        Monitor.Exit(obj1);
      }
    }

    //Returns true when the two dictionaries are the same or both dont exist.
    bool DictionaryEquals<K, V>(IDictionary<K, V> d1, IDictionary<K, V> d2)
    {
      if (d1 == null && d2 == null)
      {
        return true;
      }

      if ((d1 == null && d2 != null) || (d1 != null && d2 == null))
      {
        return false;
      }

      if (d1.Count != d2.Count)
      {
        return false;
      }

      foreach (var kv in d1)
      {
        V v2;
        if (!d2.TryGetValue(kv.Key, out v2))
        {
          return false;
        }
        if (kv.Value == null)
        {
          if (v2 != null)
          {
            return false;
          }
          continue;
        }
        if (!Utilities.ObjectEquals(kv.Value, v2))
        {
          return false;
        }
      }
      return true;
    }

    //Collapse all the CCSMP values into the normal values.
    internal IDictionary<string, object> Collapse()
    {
      var result = new Dictionary<string, object>();
      lock (this.InternalLock)
      {
        foreach (var kv in this.m_map)
        {
          if (!kv.Key.StartsWith(CCSMP_PREFIX))
          {
            result[kv.Key] = kv.Value;
          }
        }
        // Prefixed entries are copied in a second pass so they overwrite plain ones: with "A"=1
        // and "__C__A"=2 the result holds A=2.
        foreach (var kv in this.m_map)
        {
          if (kv.Key.StartsWith(CCSMP_PREFIX))
          {
            var key = kv.Key.Substring(CCSMP_PREFIX.Length);
            result[key] = kv.Value;
          }
        }
      }
      return result;
    }

    ///<inheritdoc/>
    public override bool Equals(object obj)
    {
      var to = obj as BaseProperties;
      if (to == null)
      {
        return false;
      }

      DualLock(this.InternalLock, to.InternalLock);
      try
      {
        return DictionaryEquals(this.m_map, to.m_map) && DictionaryEquals(this.m_referenceMap, to.m_referenceMap);
      }
      finally
      {
        DualExit(this.InternalLock, to.InternalLock);
      }
    }

    ///<inheritdoc/>
    public override int GetHashCode()
    {
      var hc = 0;
      lock (this.InternalLock)
      {
        // Monitor locks are reentrant, so the nested locking in GetPropertyNames and
        // GetPropertyValue does not block. Summing makes the result independent of enumeration
        // order. For example, a name hash of 1 and a value hash of 2 add 127 + 262142 = 262269,
        // and sums wrap on overflow in the default unchecked context.
        foreach (var name in this.GetPropertyNames())
        {
          var value = this.GetPropertyValue(name);
          hc += 127 * name.GetHashCode() + 131071 * (value != null ? value.GetHashCode() : 0);
        }
      }
      return hc;
    }
  }
}
