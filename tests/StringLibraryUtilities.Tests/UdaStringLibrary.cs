/*
 * Loaded by the tests as a host would load it. It mixes members the base class must list with
 * members it must leave out. The marked members whose result and parameters are strings, string
 * arrays, UdaVariables or UdaVariable arrays are listed. Number and Length return int, Twice takes
 * an int, and Unmarked and Plain have no attribute, so these are left out.
 */
using System;
using System.Reflection;
using Keysight.N5467X.StringLibraryUtilities;

namespace N5467A.UdaUserLibrary
{
    /// <summary>
    /// The user library the tests load as the UDA application would:
    /// conforming members, and members that must be left out.
    /// </summary>
    public class UdaStringLibrary : UserStringLibraryBase
    {
        protected override Assembly GetAssembly()
        {
            return typeof(UdaStringLibrary).Assembly;
        }

        [UdaUserProperty(ValueDescription = "A fixed word")]
        public static string Word { get { return "word"; } }

        [UdaUserProperty]
        public static string Broken { get { throw new InvalidOperationException("no value"); } }

        [UdaUserProperty]
        public static int Number { get { return 1; } }

        public static string Unmarked { get { return "unmarked"; } }

        [UdaUserFunction(ReturnValueDescription = "The joined items", ParameterDescriptions = "separator, items")]
        public static string Join(string separator, string[] items)
        {
            return string.Join(separator, items);
        }

        [UdaUserFunction]
        public static string Upper(UdaVariable variable)
        {
            return variable.Value.ToUpperInvariant();
        }

        [UdaUserFunction]
        public static string Count(UdaVariable[] variables)
        {
            return variables.Length.ToString();
        }

        [UdaUserFunction]
        public static string Fail(string text)
        {
            // Always throws, so the message that wraps a failing function can be checked.
            throw new FormatException("bad " + text);
        }

        [UdaUserFunction]
        public static int Length(string text)
        {
            return text.Length;
        }

        [UdaUserFunction]
        public static string Twice(int number)
        {
            return (2 * number).ToString();
        }

        public static string Plain(string text)
        {
            return text;
        }
    }
}
