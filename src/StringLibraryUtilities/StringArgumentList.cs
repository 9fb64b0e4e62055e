using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Keysight.N5467X.StringLibraryUtilities
{
    /// <summary>
    /// Represents parsed text from a function-call-syntax string
    /// for UDAs in the intended UDA-function-call format, e.g.
    /// 
    ///     libraryID:FunctionName(arg1,arg2,...,arg_n)
    /// 
    /// This class receives the text from this format that appears within the
    /// parentheses.
    /// </summary>
    [Serializable]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public class StringArgumentList
    {
        public class ArgumentInfo
        {
            public string Text { get; set; }

            public int IndexInExpression { get; set; }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Character-level state machine. A top-level argument is complete only after a closing
        /// quote, a closing ] or the end of an unquoted word.
        /// </summary>
        private enum ParseState
        {
            LookingForArgumentStart,

            LookingForArgumentConnector,
            
            InsideLiteralString,
            
            InsideVariableOrLibraryElement,
            
            InsideArrayElementList,

            InsideArrayLiteralElement,
            
            InsideArrayVariableOrPropertyElement
        }

        public enum TokenType 
        {
            ArgumentConnector,
            ArgumentLiteral,
            ArgumentVariable,
            ArgumentProperty,
            ArgumentArrayStart,
            ArgumentArrayEnd,
            ArrayElementConnector,
            ArrayElementLiteral,
            ArrayElementVariable,
            ArrayElementProperty
        }

        /// <summary>
        /// Parallel lists. Entry i of mArgumentTypes is String for a scalar and String[] for an
        /// array. The text keeps its quotes and brackets as written.
        /// </summary>
        private readonly List<string> mArguments    = new List<string>();
        private readonly List<Type>   mArgumentTypes = new List<Type>();

        /// <summary>
        /// Given a function-call argument list, parse the argument list into a list of
        /// individual function arguments.
        /// </summary>
        /// <param name="expression">A string containing arguments like: "arg1,arg2,arg3,..."</param>
        public StringArgumentList(string expression)
        {
            // Set before parsing because mParse only ever clears it.
            Valid = true;
            mParse(expression);
        }

        /// <summary>
        /// Indicate whether the arguments string could be parsed as valid.
        /// </summary>
        public bool Valid { get; private set; }

        /// <summary>
        /// If the argument list does not parse properly, indicate the problem.
        /// </summary>
        public string InvalidReason { get; private set; }

        /// <summary>
        /// Get a list of the individual arguments expressed in the
        /// function call argument list.
        /// </summary>
        public List<string> Arguments 
        {
            get
            {
                // Returns a copy, so callers cannot alter the parsed result.
                return new List<string>(mArguments);
            }
        }

        /// <summary>
        /// Get a list of the argument types.  It is a 1:1 list w/ Arguments.
        /// </summary>
        public List<Type> ArgumentTypes
        {
            get
            {
                return new List<Type>(mArgumentTypes);
            }
        }

        /// <summary>
        /// Parses the text in the expression that represents the argument text
        /// in the UDA function-call format:
        /// 
        ///     lib:UdaName(#{argumentlist}
        /// 
        /// The text within the parentheses is passed in to this routine.
        /// 
        /// Note the various types of delimiters in the argumentlist:
        /// 
        /// separator:    , 
        /// literal:      "   ... "
        /// Array:        [ ..., ..., ... ]
        /// variable:     unquoted word looked up at runtime in context of caller
        /// </summary>
        /// <param name="expression"></param>
        private void mParse(string expression)
        {
            // Null or empty input is valid with zero arguments. Input of only white space also
            // ends valid and empty.
            if (string.IsNullOrEmpty(expression)) return;

            var currentArgument      = string.Empty;
            // Starts at -1 because the loop pre-increments. After the loop n equals
            // expression.Length, which the "Unexpected end" message reports.
            int n                    = -1;
            // Refers to the character after a backslash. It is updated only after the switch, so
            // each character is tested against the flag left by the previous one.
            bool nextCharIsEscaped   = false;
            var parseState           = ParseState.LookingForArgumentStart;
            // This is the main loop, going through all the chars of the expression.
            while (++n < expression.Length)
            {
                char c = expression[n];

                switch (parseState)
                {
                    // The base case is the start of an argument.
                    case ParseState.LookingForArgumentStart:
                        // A leading comma also fails here. For ",a" the message is "Error at
                        // position 0: Unexpected ,".
                        if (c == ',')
                        {
                            // If we see a "," when looking for an argument start, this is 
                            // an error.  It means we have two comma's, "," in a row, and the
                            // string is malformed.  Stop the parsing.
                            Valid = false;
                            InvalidReason = "Error at position " + n + 
                                           ": Unexpected ,";
                            return;
                        }

                        // Anything that's not a space results in an interesting state.
                        if (!char.IsWhiteSpace(c))
                        {
                            // The opening quote or [ is kept as part of the argument text.
                            currentArgument += c;
                            // We expect only a single s/string or an array of strings.
                            // Single strings could be a literal, unquoted string, or
                            // a variable placeholder ($MY_VAR_NAME) pointing to a value.
                            if (c == '"')
                                parseState = ParseState.InsideLiteralString;
                            else if (c == '[')
                                parseState = ParseState.InsideArrayElementList;
                            else 
                                parseState = ParseState.InsideVariableOrLibraryElement;
                        }
                        break;

                    // This state is entered after we have parsed some argument text,
                    // which is either a literal string, an array, or a variable/library element.
                    case ParseState.LookingForArgumentConnector:
                        // A trailing comma, as in "a,", leaves the state at
                        // LookingForArgumentStart, which the end check accepts.
                        if (char.IsWhiteSpace(c) || (c == ','))
                        {
                            if (c == ',')
                                parseState = ParseState.LookingForArgumentStart;
                        }
                        else
                        {
                            Valid = false;
                            InvalidReason = "Error at position " + n +
                                           ": Expected ,";
                            return;
                        }
                        break;

                    case ParseState.InsideLiteralString:
                        // We're accepting anything in the literal, space or otherwise.
                        currentArgument += c;
                        // An escaped quote does not close the literal, and the backslash stays in
                        // the text. "a\"b" (with its quotes) is one argument.
                        if (c == '"' && !nextCharIsEscaped)
                        {
                            mArguments.Add(currentArgument);
                            mArgumentTypes.Add(typeof(String));
                            currentArgument = string.Empty;
                            parseState = ParseState.LookingForArgumentConnector;
                        } 
                        break;

                    // An unquoted word ends at white space, so "abc def" yields "abc" and then
                    // fails with "Error at position 4: Expected ,".
                    case ParseState.InsideVariableOrLibraryElement:
                        // The element ends at white space, ",", or the end of the string.
                        if (char.IsWhiteSpace(c) || (c == ','))
                        {
                            // This also ends the "argument", the end of an argument
                            // is marked by , or space or the end of the string, which we don't
                            // verify.
                            mArguments.Add(currentArgument);
                            // The terminating space or comma is not added to the argument.
                            mArgumentTypes.Add(typeof(String));
                            currentArgument = string.Empty;
                            // After white space we still need a connector; after "," the next argument starts.
                            parseState = Char.IsWhiteSpace(c) ? 
                                       ParseState.LookingForArgumentConnector 
                                           : ParseState.LookingForArgumentStart;
                        }
                        else
                        {
                            currentArgument += c;
                        }
                        break;

                    case ParseState.InsideArrayElementList:
                        // Any [ met in this state fails, including "[[a]]" at position 1.
                        if (c == '[')
                        {
                            // Two [ in a row is an error.
                            Valid = false;
                            InvalidReason = "Error at position " + n + ": Unexpected [";
                            return;
                        } 
                        // Anything other than the start of the list means we 
                        // want to accept the element.  This includes whitespace,
                        // strings, and simple expressions.
                        currentArgument += c;
                        if (!Char.IsWhiteSpace(c) && (c != ','))
                        {
                            // "[]" closes here at once and is stored as "[]".
                            if (c == ']')
                            {
                                // ] encountered, so we've seen the whole argument.
                                mArguments.Add(currentArgument);
                                mArgumentTypes.Add(typeof(String[]));
                                currentArgument = string.Empty;
                                parseState = ParseState.LookingForArgumentConnector;

                            }
                            else
                            {
                                parseState = (c == '"' ? ParseState.InsideArrayLiteralElement
                                                 : ParseState.InsideArrayVariableOrPropertyElement);
                            }
                        }
                        break;

                    case ParseState.InsideArrayLiteralElement:
                        currentArgument += c;
                        // As with top-level literals, a quote preceded by a backslash does not end
                        // the element.
                        if (c == '"' && !nextCharIsEscaped)
                        {
                            parseState = ParseState.InsideArrayElementList;
                        }
                        break;

                    case ParseState.InsideArrayVariableOrPropertyElement:
                        currentArgument += c;
                        // What follows a variable or property element is a , or space
                        if (char.IsWhiteSpace(c) || (c == ','))
                        {
                            parseState = ParseState.InsideArrayElementList;
                        } 
                        else if (c == ']')
                        {
                            // ] encountered, so we've seen the whole argument.
                            mArguments.Add(currentArgument);
                            mArgumentTypes.Add(typeof(String[]));
                            currentArgument = string.Empty;
                            parseState = ParseState.LookingForArgumentConnector;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // A backslash escapes only the next character. In \\" the second backslash clears
                // the flag, so the quote is not escaped.
                if (nextCharIsEscaped)
                {
                    nextCharIsEscaped = false;
                }
                else if (c == '\\')
                {
                    nextCharIsEscaped = true;
                }
            }
            // If we get to the end of the string and we're in this state,
            // we finish the state by adding this 'argument' to the arguments list.
            if (parseState == ParseState.InsideVariableOrLibraryElement)
            {
                mArguments.Add(currentArgument);
                mArgumentTypes.Add(typeof(String));
            }
            // Ending inside a literal string or an array means the string is malformed.
            else if (parseState != ParseState.LookingForArgumentStart &&
                     parseState != ParseState.LookingForArgumentConnector)
            {
                Valid = false;
                InvalidReason = "Error at position " + n + ": Unexpected end";
            }
        }
    }
}
