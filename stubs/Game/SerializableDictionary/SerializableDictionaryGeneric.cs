// Stand-in of the SerializableDictionary package's generic class (its static half is 002_DaldeZo/src/SerializableDictionary.cs):
// a Dictionary that the engine stand-in copies on Instantiate and that prefabs fill as [ { key = k, value = v }, ... ].
using System;
using System.Collections.Generic;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
