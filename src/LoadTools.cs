using System;
using System.Linq;

namespace Game.Scripts.Main
{
    public static class LoadTools
    {
        /// <summary>
        /// Splits a dotted string such as "1.5.0" and converts each part, in order.
        /// </summary>
        public static T[] FuncSplitStringP<T>(string value, Func<string, T> convert)
        {
            return value.Split('.').Select(convert).ToArray();
        }
    }
}
