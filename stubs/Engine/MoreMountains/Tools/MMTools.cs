// Stand-in of small MoreMountains.Tools pieces: MMCoroutine, MMGameEvent, the MMCondition attributes and MMRigidbodyInterface.
using System;
using System.Collections;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMCoroutine
    {
        /// <summary>Yielded from a coroutine: waits the given seconds of scaled time, frame by frame.</summary>
        public static IEnumerator WaitFor(float seconds)
        {
            float elapsed = 0f;
            while (elapsed < seconds)
            {
                yield return null;
                elapsed += Time.deltaTime;
            }
        }
    }

    public struct MMGameEvent
    {
        public string EventName;

        public MMGameEvent(string newName)
        {
            EventName = newName;
        }
    }

    /// <summary>Inspector hint: the field is shown only while the named bool field is true.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MMConditionAttribute : Attribute
    {
        public readonly string ConditionBoolean;
        public readonly bool Hidden;

        public MMConditionAttribute(string conditionBoolean, bool hidden = false)
        {
            ConditionBoolean = conditionBoolean;
            Hidden = hidden;
        }
    }

    /// <summary>Inspector hint: the field is shown only while the named enum field has one of the values.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MMEnumConditionAttribute : Attribute
    {
        public readonly string ConditionEnum;
        public readonly int[] EnumValues;

        public MMEnumConditionAttribute(string conditionEnum, params int[] enumValues)
        {
            ConditionEnum = conditionEnum;
            EnumValues = enumValues;
        }
    }

    /// <summary>One face for the body of the GameObject (here a Rigidbody2D, the only body the stand-in has).</summary>
    public class MMRigidbodyInterface : MonoBehaviour
    {
        [NonSerialized] Rigidbody2D _rigidbody2D;

        Rigidbody2D Body => _rigidbody2D != null ? _rigidbody2D : (_rigidbody2D = GetComponent<Rigidbody2D>());

        public Vector3 Velocity
        {
            get => Body != null ? (Vector3)Body.velocity : Vector3.zero;
            set
            {
                if (Body != null)
                {
                    Body.velocity = value;
                }
            }
        }

        public void IsKinematic(bool status)
        {
            if (Body != null)
            {
                Body.isKinematic = status;
            }
        }

        public void AddForce(Vector3 force)
        {
            if (Body != null)
            {
                Body.AddForce(force);
            }
        }
    }
}
