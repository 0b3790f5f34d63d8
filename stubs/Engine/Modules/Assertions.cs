// Stand-in of UnityEngine.Assertions: Assert checks that log (or, with raiseExceptions, throw) an AssertionException.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage)
        {
        }
    }

    /// <summary>
    /// Unity marks these checks Conditional on UNITY_ASSERTIONS, so builds without that symbol drop
    /// the calls; here they always run.
    /// </summary>
    public static class Assert
    {
        /// <summary>Off (as in Unity): a failed check is logged as an exception and the code goes on.</summary>
        public static bool raiseExceptions;

        static void Fail(string message, string userMessage)
        {
            var e = new AssertionException(message, userMessage);
            if (raiseExceptions)
            {
                throw e;
            }
            Debug.LogException(e);
        }

        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
            {
                Fail("Value was False", message);
            }
        }

        public static void IsFalse(bool condition, string message = null)
        {
            if (condition)
            {
                Fail("Value was True", message);
            }
        }

        public static void IsNull(object value, string message = null)
        {
            if (!IsNullValue(value))
            {
                Fail("Value was not Null", message);
            }
        }

        public static void IsNotNull(object value, string message = null)
        {
            if (IsNullValue(value))
            {
                Fail("Value was Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail($"Values are not equal.\nExpected: {expected} == {actual}", message);
            }
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail($"Values are equal.\nExpected: {expected} != {actual}", message);
            }
        }

        static bool IsNullValue(object value) => value == null || (value is Object o && o == null);
    }
}
