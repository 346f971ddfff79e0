// Stand-in for UnityEngine.Assertions (Unity engine): failed assertions are logged (or thrown when raiseExceptions is set).
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        readonly string m_UserMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }
        public override string Message => m_UserMessage == null ? base.Message : base.Message + "\n" + m_UserMessage;
    }

    public static class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage == null ? "" : "\n" + userMessage));
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        /// <summary>
        /// Unity's Assert methods carry Conditional("UNITY_ASSERTIONS") and are left out of builds
        /// without that symbol; these have no such attribute, so every call here is compiled and
        /// always checks its values.
        /// </summary>
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!Eq(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (Eq(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
        static bool Eq<T>(T a, T b)
        {
            if (a is Object ua || b is Object) return (a as Object) == (b as Object);
            return EqualityComparer<T>.Default.Equals(a, b);
        }
        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, null, 0.00001f);
        public static void AreApproximatelyEqual(float expected, float actual, string message) => AreApproximatelyEqual(expected, actual, message, 0.00001f);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, null, tolerance);
        public static void AreApproximatelyEqual(float expected, float actual, string message, float tolerance)
        {
            if (Math.Abs(expected - actual) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotApproximatelyEqual(float expected, float actual) => AreNotApproximatelyEqual(expected, actual, null, 0.00001f);
        /// <summary>
        /// Unity also offers AreNotApproximatelyEqual overloads that take only a message or only a
        /// tolerance; this stub has only the bare form and this full one.
        /// </summary>
        public static void AreNotApproximatelyEqual(float expected, float actual, string message, float tolerance)
        {
            if (Math.Abs(expected - actual) <= tolerance) Fail("Values are close.\nExpected: " + expected + " != " + actual, message);
        }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (!isNull) Fail("Value was not Null", message);
        }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (isNull) Fail("Value was Null", message);
        }
    }
}
