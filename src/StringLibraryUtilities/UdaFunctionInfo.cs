using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Keysight.N5467X.StringLibraryUtilities
{
    /// <summary>
    /// Encapsulates everything pertaining to a function implemented
    /// in a UDA library.
    /// </summary>
    [Serializable]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public class UdaFunctionInfo
    {
        public const char ArgumentSeparator = ',';
        private const char ArrayElementSeparator = ',';
        private const char ArrayEndChar = ']';
        private const char ArrayStartChar = '[';
        
        private readonly string mFunctionName;
        private readonly string mParameterDescriptions = string.Empty;
        private readonly List<string> mParameters = new List<string>();
        private readonly List<Type> mParameterTypes = new List<Type>();
        private readonly string mReturnValueDescription = string.Empty;
        private bool mSignatureError;

        /// <summary>
        /// Parameter text and types come from StringArgumentList. SignatureError is set when that
        /// text does not parse.
        /// </summary>
        public UdaFunctionInfo(string libraryId, string functionName, string allParameterText)
        {
            LibraryId = libraryId;
            mFunctionName = functionName;

            mSignatureError = !ParseArguments(allParameterText, ref mParameterTypes, ref mParameters);
        }

        /// <summary>
        /// Only types are recorded here. mParameters stays empty, so the members that read
        /// parameter text have nothing to index for these instances.
        /// </summary>
        public UdaFunctionInfo(string libraryId, 
                               string functionName, 
                               IEnumerable<Type> parameterTypes, 
                               string returnValueDescription, 
                               string parameterDescriptions)
        {
            LibraryId = libraryId;
            mFunctionName = functionName;
            mParameterTypes.AddRange(parameterTypes);
            mReturnValueDescription = returnValueDescription;
            mParameterDescriptions = parameterDescriptions;
        }

        /// <summary>
        /// Backs NullInfo: empty LibraryId, null name, no parameters.
        /// </summary>
        private UdaFunctionInfo()
        {
            LibraryId = string.Empty;
        }

        /// <summary>
        /// This value can change on-the-fly based on what
        /// is requested in the UDA library.
        /// </summary>
        public string LibraryId { get; set; }

        public string FunctionName { get { return mFunctionName; } }

        /// <summary>
        /// This is the name that includes the (potentially changing) library Id.
        /// </summary>
        public string FullName
        {
            get
            {
                // A null or empty id gives the bare name, e.g. "Fn" rather than "lib:Fn".
                if (string.IsNullOrEmpty(LibraryId))
                {
                    return FunctionName;
                }
                else
                {
                    return LibraryId + ":" + FunctionName;
                }    
            }
        }

        public int NumParameters { get { return mParameterTypes.Count; } }

        public string ReturnValueDescription { get { return mReturnValueDescription; } }

        public string Signature 
        {
            get
            {
                string retval = FullName + "(";
                foreach (var type in mParameterTypes)
                {
                    string typeName = type.ToString();
                    // Only a leading namespace prefix is removed. System.String[] becomes
                    // "String[]", giving e.g. "lib:Fn(String,String[])".
                    if (typeName.StartsWith("System."))
                    {
                        int nchars = "System.".Length;
                        typeName = typeName.Substring(nchars);

                    }
                    else if (typeName.StartsWith("Keysight.N5467X.StringLibraryUtilities."))
                    {
                        int nchars = "Keysight.N5467X.StringLibraryUtilities.".Length;
                        typeName = typeName.Substring(nchars);
                    }
                    retval += typeName + ArgumentSeparator;
                }
                // Removes the last separator. With no parameters nothing is trimmed and the result
                // is "lib:Fn()".
                retval = retval.TrimEnd(ArgumentSeparator) + ")";
                return retval;
            }
        }

        public string ParameterDescriptions { get { return mParameterDescriptions; } }

        /// <summary>
        /// Reads mParameters by the index of mParameterTypes, so both lists must have the same
        /// length. Every type other than string is handled as an array.
        /// </summary>
        public bool ArgumentError
        {
            get
            {
                var stringType = typeof(string);
                for (int i = 0; i < mParameterTypes.Count; i++)
                {
                    if (mParameterTypes[i] == stringType)
                    {
                        // These are scalar arguments
                        bool goodParameterText = IsValidValueOrPotentialVariable(mParameters[i]);
                        if (goodParameterText == false)
                        {
                            return true;
                        }
                    }
                    else 
                    {
                        // These are array arguments.
                        string text = mParameters[i].Trim();
                        // The element split ignores quotes. "[]" splits into one empty element and
                        // "[a,,b]" has an empty one, and both report an error.
                        var elementsText = text.TrimStart(ArrayStartChar).TrimEnd(ArrayEndChar)
                                                            .Split(ArrayElementSeparator);
                        foreach (var element in elementsText)
                        {
                            bool isValidValue = IsValidValueOrPotentialVariable(element.Trim());
                            if (isValidValue == false)
                            {
                                // Not valid!
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        public bool SignatureError { get { return mSignatureError; } }

        #region methods
        /// <summary>
        /// Requires the exact type, so an instance of a subclass is never equal to one of this
        /// class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(UdaFunctionInfo)) return false;
            return Equals((UdaFunctionInfo) obj);
        }

        public override string ToString()
        {
            string retval = FullName + "(";
            foreach (Type type in mParameterTypes)
            {
                retval += type.ToString() + ArgumentSeparator;
            }
            retval = retval.TrimEnd(ArgumentSeparator) + ")";
            return retval;
        }

        /// <summary>
        /// Uses only the parameter count. Equal type lists imply equal counts, so this stays
        /// consistent with Equals. Overflow wraps under unchecked.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (mFunctionName != null ? mFunctionName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LibraryId != null ? LibraryId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (mParameterTypes != null ? mParameterTypes.Count : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Returns a value indicating that a function parameter could be in the
        /// form of a value, or in some way that we don't yet know for sure
        /// that the text is the right form.  If it's a variable,
        /// the value will be replaced with the value.
        /// </summary>
        /// <returns></returns>
        public static bool IsValidValueOrPotentialVariable(string valueText)
        {
            // A value wrapped in quotes passes regardless of its content. Any other text fails if
            // it contains white space anywhere: "a b" fails, "$x" passes.
            if (string.IsNullOrEmpty(valueText)) return false;
            if (valueText.StartsWith("\"") && valueText.EndsWith("\""))
            {
                // A quoted string is a valid value.
                return true;
            }
            // Otherwise, it's a variable, function, or number.
            // We don't have any way to test a potential variable,
            // so assume it's true.
            // Look for white space -- that's bad.
            Regex whiteSpaceLocator = new Regex(@"\s+",
                                               RegexOptions.Compiled);
            Match match = whiteSpaceLocator.Match(valueText);

            return match.Length == 0;
        }

        public static readonly UdaFunctionInfo NullInfo = new UdaFunctionInfo();

        public bool Equals(UdaFunctionInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Types must match exactly and in order.
            var parametersAreCompatible = mParameterTypesAreEqual(mParameterTypes, other.mParameterTypes);
            return Equals(other.mFunctionName, mFunctionName) && Equals(other.LibraryId, LibraryId) && parametersAreCompatible;
        }

        /// <summary>
        /// One-way. Nothing shown clears the flag again.
        /// </summary>
        public void SetSignatureError()
        {
            mSignatureError = true;
        }

        private static bool mParameterTypesAreEqual(IList<Type> lhs, IList<Type> rhs)
        {
            // Any parameter mismatch means they aren't equal.
            if (lhs.Count != rhs.Count)
            {
                return false;
            }
            // So do a quick check for member equality.
            for (int i = 0; i < lhs.Count; i++ )
            {
                if (lhs[i] != rhs[i])
                {
                    return false;
                }
            }
            return true;
        }

        public Type GetParameterType(int parameterIndex)
        {
            // An index out of range throws ArgumentOutOfRangeException from the list.
            return mParameterTypes[parameterIndex];
        }

        /// <summary>
        /// Get the text value for the scalar SCPI parameter at parameterIndex
        /// </summary>
        /// <param name="parameterIndex"></param>
        /// <returns></returns>
        public string GetScalarParameter(int parameterIndex)
        {
            // Only the upper bound is checked. A negative index reaches the list indexer, which
            // throws ArgumentOutOfRangeException.
            if (parameterIndex >= mParameterTypes.Count)
            {
                string msg = "For UdaFunction " + mFunctionName +
                             ", Parameter index " + parameterIndex +
                             " requested but parameter count = " + mParameters.Count;
                throw new ArgumentException(msg);
            }
            if (mParameterTypes[parameterIndex] != typeof(string))
            {
                string msg = "For UdaFunction " + mFunctionName +
                             ", Parameter index " + parameterIndex +
                             ", String requested but type is String[]";
                throw new ArgumentException(msg);
            }
            return mParameters[parameterIndex];
        }

        /// <summary>
        /// Get the value for the array-typed SCPI parameter at parameterIndex.
        /// </summary>
        /// <param name="parameterIndex"></param>
        /// <returns></returns>
        public string[] GetArrayParameter(int parameterIndex)
        {
            if (parameterIndex >= mParameterTypes.Count)
            {
                string msg = "For UdaFunction " + mFunctionName +
                             ", Parameter index " + parameterIndex +
                             " requested but parameter count = " + mParameters.Count;
                throw new ArgumentException(msg);
            }
            if (mParameterTypes[parameterIndex] != typeof(string[]))
            {
                string msg = "For UdaFunction " + mFunctionName +
                             ", Parameter index " + parameterIndex + 
                             ", String[] requested but type is String";
                throw new ArgumentException(msg);
            }
            // Remove first and last array chars
            string text = mParameters[parameterIndex].TrimStart(ArrayStartChar).TrimEnd(ArrayEndChar);
            // Split on the array element separator to get each array number
            return text.Split(ArrayElementSeparator);
        }

        /// <summary>
        /// Both lists are replaced with fresh copies. On invalid input they still hold the
        /// arguments parsed before the error.
        /// </summary>
        public static bool ParseArguments(string allArgumentText, ref List<Type> types, ref List<string> parameters)
        {
            
            // Arguments are quoted strings, or unquoted text that can have white spaces.
            // White space is irrelevant and ignored for unquoted text.
            // Examples:
            //    A quoted string example is "A simple string"
            //    An unquoted string example is ABC 
            //    An array example is [ A, B, C ] or [ "ABC", DEF]

            var args = new StringArgumentList(allArgumentText);
            parameters = args.Arguments;
            types = args.ArgumentTypes;
            return args.Valid;
        }
        #endregion

    }
}
