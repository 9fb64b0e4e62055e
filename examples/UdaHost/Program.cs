/*
 * Runs a user string library from the command line the way the UDA application would. Main creates
 * the library class of this assembly from the namespace and class names in Constants and
 * initializes it with the first argument as its id. It then prints every function and property the
 * library reports. Each later argument is either --id with a new id, which renames the library and
 * prints the list again, or a call. mCall splits a call into id, name and argument text, turns the
 * text into typed values with mValue, and hands them to the library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.N5467X.StringLibraryUtilities;

namespace UdaHost
{
    /// <summary>
    /// Does the UDA application's part: creates the user library of this
    /// assembly, lists its members, and runs each call given on the command line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With no arguments there is no library id, so only the usage text is printed and the
            // exit code is 2; a normal run returns 0.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: UdaHost <libraryId> [--id <newId> | <Id:Function(arguments)> | <Id:Property>]...");
                return 2;
            }
            string typeName = Constants.RequiredNamespaceName + "." + Constants.RequiredClassName;
            // GetType with throwOnError true throws when this assembly has no type of that name,
            // so CreateInstance is never given null.
            var library = (IStringLibrary) Activator.CreateInstance(typeof(Program).Assembly.GetType(typeName, true));
            // The library gets its id before it is asked for members or calls, and keeps that id
            // until --id changes it.
            library.Initialize(args[0]);
            mPrintSignatures(library);

            for (int i = 1; i < args.Length; i++)
            {
                // --id is taken only when a value follows it, and the index moves past that value
                // so the value is not run as a call.
                if (args[i] == "--id" && i + 1 < args.Length)
                {
                    library.ChangeLibraryId(args[++i]);
                    mPrintSignatures(library);
                    continue;
                }
                // Only ArgumentException is caught, so a bad call prints its message and the
                // remaining arguments still run.
                try
                {
                    Console.WriteLine(args[i] + " = " + mCall(library, args[i]));
                }
                catch (ArgumentException exception)
                {
                    Console.WriteLine(args[i] + " error: " + exception.Message);
                }
            }
            return 0;
        }

        private static void mPrintSignatures(IStringLibrary library)
        {
            foreach (var function in library.GetFunctionInfosForAllLibraries())
            {
                Console.WriteLine(function.Signature + ": " + function.ReturnValueDescription +
                                  " (" + function.ParameterDescriptions + ")");
            }
            foreach (var property in library.GetPropertyInfosForAllLibraries())
            {
                Console.WriteLine(property.Signature + ": " + property.ValueDescription);
            }
        }

        /// <summary>
        /// Runs one call, Id:Name(arguments) or Id:Name, as the UDA application would.
        /// </summary>
        private static string mCall(IStringLibrary library, string call)
        {
            int colon = call.IndexOf(':');
            string id = call.Substring(0, colon);
            int open = call.IndexOf('(');
            // With no opening parenthesis the call names a property, so L:Version reads property
            // Version of library L.
            if (open < 0)
            {
                return library.GetPropertyValue(new UdaPropertyInfo(id, call.Substring(colon + 1), typeof(string)));
            }

            string name = call.Substring(colon + 1, open - colon - 1);
            // The argument text runs from the first ( to the last ), so any parentheses inside it
            // stay in the text.
            string text = call.Substring(open + 1, call.LastIndexOf(')') - open - 1);
            var list = new StringArgumentList(text);
            if (!list.Valid)
            {
                throw new ArgumentException(list.InvalidReason);
            }
            var parsed = new UdaFunctionInfo(id, name, text);
            if (parsed.ArgumentError)
            {
                throw new ArgumentException("An unquoted argument holds white space");
            }

            // Library functions are matched on full name and argument count; with no match, the
            // parsed info runs with no values so the library reports it as unknown.
            var function = library.GetFunctionInfosForAllLibraries()
                .FirstOrDefault(f => f.FullName == parsed.FullName && f.NumParameters == parsed.NumParameters);
            if (function == null)
            {
                return library.ExecuteFunction(parsed, new List<object>());
            }
            var parameters = new List<object>();
            // Each value comes from the text at the same index, in the form the library's declared
            // type needs: for L:Join(",", [a, b]), index 0 gives "," and then ,, and index 1 gives
            // elements a and " b", then a and b.
            for (int n = 0; n < function.NumParameters; n++)
            {
                Type type = function.GetParameterType(n);
                if (type == typeof(string[]))
                {
                    parameters.Add(parsed.GetArrayParameter(n).Select(mValue).ToArray());
                }
                else if (type == typeof(UdaVariable))
                {
                    parameters.Add(new UdaVariable { Value = mValue(parsed.GetScalarParameter(n)) });
                }
                else
                {
                    parameters.Add(mValue(parsed.GetScalarParameter(n)));
                }
            }
            return library.ExecuteFunction(function, parameters);
        }

        /// <summary>
        /// The text of one argument or element, trimmed, without a literal's quotes.
        /// </summary>
        private static string mValue(string text)
        {
            // Array elements keep their leading space, such as " b", so the text is trimmed before
            // any quotes are checked.
            text = text.Trim();
            // Only one outer pair of quotes is removed and escapes inside are left as they are; a
            // lone quote has length 1 and is kept.
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                text = text.Substring(1, text.Length - 2);
            }
            return text;
        }
    }
}
