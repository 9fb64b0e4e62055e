/*
 * Exercises the calls a host makes: listing members, reading a property, running a function and
 * renaming the library. It also checks the ArgumentException messages for unknown or throwing
 * members. xUnit builds a new instance for every test, so each test starts with a fresh library
 * initialized as L. A rename in one test therefore never reaches another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using N5467A.UdaUserLibrary;
using Xunit;

namespace Keysight.N5467X.StringLibraryUtilities.Tests
{
    /// <summary>
    /// Jobs 1 to 4: the host's calls through IStringLibrary.
    /// </summary>
    public class UserStringLibraryBaseTests
    {
        /// <summary>
        /// Typed as the interface, so every call goes through IStringLibrary the way a host's does.
        /// </summary>
        private readonly IStringLibrary mLibrary = new UdaStringLibrary();

        public UserStringLibraryBaseTests()
        {
            mLibrary.Initialize("L");
        }

        private string mJoin(string libraryId)
        {
            var info = new UdaFunctionInfo(libraryId, "Join", "\",\", [a, b]");
            // The values are passed ready-made alongside the argument text; joining a and b with ,
            // gives a,b.
            return mLibrary.ExecuteFunction(info, new List<object> { ",", new[] { "a", "b" } });
        }

        [Fact]
        public void Discover_ListsConformingMembersOnly()
        {
            var functions = mLibrary.GetFunctionInfosForAllLibraries();
            var properties = mLibrary.GetPropertyInfosForAllLibraries();

            // A signature is the id, a colon, the name and the parameter type names in parentheses
            // with no spaces. Ordinal sorting keeps the check independent of discovery order.
            Assert.Equal(new[] { "L:Count(UdaVariable[])", "L:Fail(String)", "L:Join(String,String[])", "L:Upper(UdaVariable)" },
                         functions.Select(f => f.Signature).OrderBy(s => s, StringComparer.Ordinal));
            // Property signatures carry no parentheses.
            Assert.Equal(new[] { "L:Broken", "L:Word" },
                         properties.Select(p => p.Signature).OrderBy(s => s, StringComparer.Ordinal));
            var join = functions.Single(f => f.FunctionName == "Join");
            Assert.Equal("The joined items", join.ReturnValueDescription);
            Assert.Equal("separator, items", join.ParameterDescriptions);
            Assert.Equal("A fixed word", properties.Single(p => p.PropertyName == "Word").ValueDescription);
        }

        [Fact]
        public void GetPropertyValue_ReturnsValue()
        {
            Assert.Equal("word", mLibrary.GetPropertyValue(new UdaPropertyInfo("L", "Word", typeof(string))));
        }

        [Fact]
        public void GetPropertyValue_UnknownOrThrowing_GivesArgumentException()
        {
            var unknown = Assert.Throws<ArgumentException>(
                () => mLibrary.GetPropertyValue(new UdaPropertyInfo("L", "Missing", typeof(string))));
            Assert.Equal("Unknown Property 'L:Missing'", unknown.Message);

            var broken = Assert.Throws<ArgumentException>(
                () => mLibrary.GetPropertyValue(new UdaPropertyInfo("L", "Broken", typeof(string))));
            Assert.StartsWith("Error accessing user Property 'L:Broken'", broken.Message);
            // The getter's own exception sits two levels below the ArgumentException.
            Assert.Equal("no value", broken.InnerException.InnerException.Message);
        }

        [Fact]
        public void ExecuteFunction_PassesStringArrayAndVariableArguments()
        {
            var upper = mLibrary.GetFunctionInfosForAllLibraries().Single(f => f.FunctionName == "Upper");

            Assert.Equal("a,b", mJoin("L"));
            Assert.Equal("ABC", mLibrary.ExecuteFunction(upper, new List<object> { new UdaVariable { Value = "abc" } }));
        }

        [Fact]
        public void ExecuteFunction_UnknownOrThrowing_GivesArgumentException()
        {
            var unknown = Assert.Throws<ArgumentException>(
                () => mLibrary.ExecuteFunction(new UdaFunctionInfo("L", "Nope", ""), new List<object>()));
            // With empty argument text, the unknown function is named with empty parentheses.
            Assert.Equal("Unknown function 'L:Nope()'", unknown.Message);

            var failing = Assert.Throws<ArgumentException>(
                () => mLibrary.ExecuteFunction(new UdaFunctionInfo("L", "Fail", "x"), new List<object> { "x" }));
            // The function's own exception message follows the signature after a colon and a
            // newline.
            Assert.Equal("Error executing user function 'L:Fail(String)':\nbad x", failing.Message);
        }

        [Fact]
        public void ChangeLibraryId_MovesMembersToNewId()
        {
            mLibrary.ChangeLibraryId("M");

            // After the rename, functions and properties answer only to M.
            Assert.All(mLibrary.GetFunctionInfosForAllLibraries(), f => Assert.StartsWith("M:", f.Signature));
            Assert.Equal("a,b", mJoin("M"));
            Assert.Equal("word", mLibrary.GetPropertyValue(new UdaPropertyInfo("M", "Word", typeof(string))));
            // The old id L no longer finds Join or Word.
            Assert.Throws<ArgumentException>(() => mJoin("L"));
            Assert.Throws<ArgumentException>(
                () => mLibrary.GetPropertyValue(new UdaPropertyInfo("L", "Word", typeof(string))));
        }
    }
}
