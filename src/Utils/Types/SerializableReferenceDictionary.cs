using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// The dictionary BaseProperties keeps its reference-typed values in. BaseProperties is
    /// [Serializable], so this field type is too.
    /// </summary>
    [Serializable]
    internal class SerializableReferenceDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
