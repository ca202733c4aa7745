/*
 * Parses configuration values from their ToString text. getInteger returns null when the text
 * isn't an int. IsBool tests whether setBool's bool.Parse will succeed, so callers check IsBool
 * before calling setBool.
 */
using System;

namespace Logger.LogUtils
{
    class CustomClassTypeConvertor
    {
        internal static Nullable<int> getInteger(Object value)
        {
            int number = -1;
            // Calling ToString on a null value throws, so callers check for null first. 2048 and
            // "2048" both give 2048, while "2.5" gives null.
            if (int.TryParse(value.ToString(), out number))
            {
                return number;
            }
            return null;
        }

        internal static bool IsBool(Object value) {
            bool returnValue;
            if (bool.TryParse(value.ToString(), out returnValue))
            {
                return true;
            }
            return false;
        }

        internal static bool setBool(Object value)
        {
            return bool.Parse(value.ToString());
        }
    }
}
