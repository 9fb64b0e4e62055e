/*
 * A sample user library. UserStringLibraryBase exposes the static members marked UdaUserProperty
 * or UdaUserFunction as libraryId:Name, and the descriptions in the attributes come with them.
 */
using System.Linq;
using System.Reflection;
using Keysight.N5467X.StringLibraryUtilities;

namespace N5467A.UdaUserLibrary
{
    /// <summary>
    /// A sample user string library: one property and four functions
    /// that the UDA application can call as libraryId:Name.
    /// </summary>
    public class UdaStringLibrary : UserStringLibraryBase
    {
        protected override Assembly GetAssembly()
        {
            return typeof(UdaStringLibrary).Assembly;
        }

        [UdaUserProperty(ValueDescription = "The version of this library")]
        public static string Version
        {
            // Read from this assembly's version each time the property is read.
            get { return typeof(UdaStringLibrary).Assembly.GetName().Version.ToString(); }
        }

        [UdaUserFunction(ReturnValueDescription = "first followed by second",
                         ParameterDescriptions = "first, second")]
        public static string Concat(string first, string second)
        {
            return first + second;
        }

        [UdaUserFunction(ReturnValueDescription = "The items joined by the separator",
                         ParameterDescriptions = "separator, items")]
        public static string Join(string separator, string[] items)
        {
            return string.Join(separator, items);
        }

        [UdaUserFunction(ReturnValueDescription = "The variable's value in upper case",
                         ParameterDescriptions = "variable")]
        public static string Upper(UdaVariable variable)
        {
            return variable.Value.ToUpperInvariant();
        }

        [UdaUserFunction(ReturnValueDescription = "text repeated count times",
                         ParameterDescriptions = "text, count")]
        public static string Repeat(string text, string count)
        {
            // Arguments arrive as strings, so count is text parsed here: Repeat(ab, 3) gives
            // ababab. A count that isn't an integer makes int.Parse throw, and a negative count
            // makes Enumerable.Repeat throw.
            return string.Concat(Enumerable.Repeat(text, int.Parse(count)));
        }
    }
}
