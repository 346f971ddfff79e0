// Stand-in helper for Unity's number formatting in ToString (Unity engine): invariant culture, no "-0.0".
using System.Globalization;

namespace UnityEngine
{
    internal static class UnityFormat
    {
        // Unity's Mono runtime prints a value that rounds to zero without a minus sign.
        public static string F(float value, string format)
        {
            string s = value.ToString(format, CultureInfo.InvariantCulture);
            if (s.Length > 1 && s[0] == '-' && s.IndexOfAny("123456789".ToCharArray()) < 0 && s.IndexOf('E') < 0 && s.IndexOf('N') < 0 && s.IndexOf('I') < 0)
                return s.Substring(1);
            return s;
        }
    }
}
