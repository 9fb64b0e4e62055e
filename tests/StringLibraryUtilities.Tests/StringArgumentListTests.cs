/*
 * Checks how argument text is split into arguments. It covers the kinds of argument, the error
 * text and position for malformed input, the flag for unquoted white space, and how parameter
 * access refuses a wrong index or kind.
 */
using System;
using Xunit;

namespace Keysight.N5467X.StringLibraryUtilities.Tests
{
    /// <summary>
    /// Job 5: parsing the argument text of a call.
    /// </summary>
    public class StringArgumentListTests
    {
        /// <summary>
        /// A quoted literal with escaped quotes, an unquoted word, and an array whose second
        /// element is quoted and holds a space.
        /// </summary>
        private const string AllKinds = "\"a \\\"b\\\"\", 1e+5, [x, \"y z\"]";

        [Fact]
        public void Parse_SplitsLiteralsWordsAndArrays()
        {
            var list = new StringArgumentList(AllKinds);
            var info = new UdaFunctionInfo("L", "F", AllKinds);

            Assert.True(list.Valid);
            // Arguments keep their raw text, with quotes and brackets included; only the array is
            // typed string[].
            Assert.Equal(new[] { "\"a \\\"b\\\"\"", "1e+5", "[x, \"y z\"]" }, list.Arguments);
            Assert.Equal(new[] { typeof(string), typeof(string), typeof(string[]) }, list.ArgumentTypes);
            Assert.False(info.SignatureError);
            Assert.False(info.ArgumentError);
            Assert.Equal("1e+5", info.GetScalarParameter(1));
            // Array elements are split at commas but not trimmed, so the second element keeps its
            // leading space and its quotes.
            Assert.Equal(new[] { "x", " \"y z\"" }, info.GetArrayParameter(2));
        }

        /// <summary>
        /// Positions are zero-based character indexes: the second comma in a,,b is at 2, and an
        /// unclosed literal fails at 4, its length.
        /// </summary>
        [Theory]
        [InlineData("a,,b", "Error at position 2: Unexpected ,")]
        [InlineData("a b", "Error at position 2: Expected ,")]
        [InlineData("[[a]", "Error at position 1: Unexpected [")]
        [InlineData("\"abc", "Error at position 4: Unexpected end")]
        public void Parse_MalformedText_IsNotValid(string text, string reason)
        {
            var list = new StringArgumentList(text);

            Assert.False(list.Valid);
            Assert.Equal(reason, list.InvalidReason);
            Assert.True(new UdaFunctionInfo("L", "F", text).SignatureError);
        }

        [Theory]
        [InlineData("[a b, c]")]
        [InlineData("[a\tb]")]
        public void ArgumentError_FlagsUnquotedWhiteSpace(string text)
        {
            // Unquoted white space inside an array element, whether a space or a tab, sets
            // ArgumentError.
            Assert.True(new UdaFunctionInfo("L", "F", text).ArgumentError);
        }

        [Fact]
        public void GetParameter_RefusesWrongIndexOrType()
        {
            // Index 0 is a scalar, 1 is an array and 2 is past the end, so each call below asks
            // for the wrong kind or a missing index.
            var info = new UdaFunctionInfo("L", "F", "a, [b]");

            Assert.Throws<ArgumentException>(() => info.GetScalarParameter(1));
            Assert.Throws<ArgumentException>(() => info.GetScalarParameter(2));
            Assert.Throws<ArgumentException>(() => info.GetArrayParameter(0));
            Assert.Throws<ArgumentException>(() => info.GetArrayParameter(2));
        }
    }
}
