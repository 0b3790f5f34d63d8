/*
 * Three file modes, Read, Write and Append; Read is zero.
 */
using UnityEngine;
using System.Runtime;
using Debug = UnityEngine.Debug;

namespace ES3Internal
{
    public enum ES3FileMode { Read, Write, Append }
}
