/*
 * Extension method that turns a string into a value of enum T by comparing the string with each
 * value's name. It returns defaultValue if T is not an enum or if no name matches.
 */
using UnityEngine;
using QuameVio.ZallaVan;

public static class MiscUtils 
{
    public static T ToEnum<T>(this string stringValue, T defaultValue) where T : struct, System.IConvertible
    {
        if (typeof(T).IsEnum)
        {
            foreach (T value in System.Enum.GetValues(typeof(T)))
            {
                // The comparison is exact and case-sensitive, so "coins" does not match COINS.
                if (value.ToString() == stringValue)
                {
                    return value;
                }
            }
        }

        return defaultValue;
    }
}   
