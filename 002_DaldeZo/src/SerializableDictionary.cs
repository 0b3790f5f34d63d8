/*
 * Storage<T> wraps a single value in a serializable class field.
 */
using System;
using UnityEngine;

public static class SerializableDictionary
{
    [Serializable()]
    public class Storage<T>
    {
        public T data;
    }
}
