// Stand-in for UnityEngine.AndroidJavaException (Unity engine): never thrown here, no Java runtime.
using System;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }
}
