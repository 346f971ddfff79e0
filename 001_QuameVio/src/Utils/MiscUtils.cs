/*
 * Static helpers for random orderings, number text with thousands separators, and listing enum
 * values. The random helpers use UnityEngine.Random, so they follow its shared global state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace Utils
{
    public static class MiscUtils
    {
        /// <summary>
        /// Returns an array of ints from 0 to n, with 0 to n essentially shuffled.
        /// </summary>
        /// <param name="list">The list to base the permutated indexes from.</param>
        /// <returns></returns>
        public static List<int> GetRandomIndexesFromList(IList list)
        {
            // For a list of Count 3 the result is some order of 0, 1, 2. An empty list gives an
            // empty result.
            List<int> result = new List<int>();

            for (int i = 0; i < list.Count; i++)
            {
                result.Add(i);
            }

            for (int i = result.Count - 1; i > 0; --i)
            {
                // The upper bound of Range(int, int) is exclusive, so i + 1 lets slot i pick any
                // index from 0 to i, including itself, as a Fisher–Yates shuffle requires.
                int rnd = UnityEngine.Random.Range(0, i + 1);
                int member = result[rnd];

                result[rnd] = result[i];
                result[i] = member;
            }

            return result;
        }

        public static void ShuffleList(IList list)
        {
            if (list.Count <= 1)
            {
                return;
            }
            else if (list.Count == 2)
                {
                    // random chance of swapping
                    int ranNumber = UnityEngine.Random.Range(0, 100);
                    // Range(0, 100) returns 0 to 99, and ≤ 50 covers 51 of those values, so the
                    // two items swap 51 times in 100.
                    if (ranNumber <= 50)
                    {
                        object temp = list[0];
                        list[0] = list[1];
                        list[1] = temp;
                    }

                    return;
                }
            
            // Range's int upper bound is exclusive, so n + 1 lets an element stay where it is.
            // Two passes are run.
            for (int j = 0; j < 2; ++j)
            {
                int n = list.Count;
                while (n > 1)
                {
                    n--;

                    int k = UnityEngine.Random.Range(0, n + 1);
                    // Swaps through object so the method works on a non-generic IList; the list
                    // must accept the boxed values written back.
                    object tempValue = list[n];
                    list[n] = list[k];
                    list[k] = tempValue;
                }
            }
        }

        public static string AddCommasToNumber(int number)
        {
            // The "n0" format uses the current culture's group separator and no decimals, e.g.
            // 1234567 becomes "1,234,567" under en-US.
            return String.Format("{0:n0}", number);
        }

        public static string AddCommasToNumber(string numberAsString)
        {
            int intValue = 0;
            // Text too large for int is tried again as long, e.g. "3000000000" becomes
            // "3,000,000,000". If that also fails, TryParse leaves 0, so "abc" becomes "0".
            if (!int.TryParse(numberAsString, out intValue))
            {
                long longValue = 0;
                long.TryParse(numberAsString, out longValue);
                return AddCommasToNumber(longValue);
            }

            return AddCommasToNumber(intValue);
        }

        public static string AddCommasToNumber(long number)
        {
            return String.Format("{0:n0}", number);
        }

        public static List<T> EnumToList<T>() where T : struct, IConvertible
        {
            List<T> results = new List<T>();
            // If T is not an enum, an error is logged and an empty list is returned.
            if (!typeof(T).IsEnum)
            {
                Debug.LogError("Cannot convert to Enum.  This is not an Enum.");
            }
            else
            {
                // Values come in the order Enum.GetValues returns them, which is sorted by
                // underlying value.
                foreach (T value in Enum.GetValues(typeof(T)))
                {
                    results.Add(value);
                }
            }

            return results;
        }
    }
}
