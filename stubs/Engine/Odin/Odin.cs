// Stand-in of Odin Inspector (Sirenix): SerializedMonoBehaviour and the OdinSerialize attribute.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// A MonoBehaviour whose fields Unity cannot serialize (dictionaries, interfaces) are serialized too. The
    /// stand-in's Instantiate already copies such fields when they are public or marked [SerializeField]/[OdinSerialize].
    /// </summary>
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
    }
}

namespace Sirenix.Serialization
{
    /// <summary>Marks a field or property for serialization by Odin; Instantiate copies such fields.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }
}
