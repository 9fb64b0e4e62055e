using System;

namespace Keysight.N5467X.StringLibraryUtilities
{
    /// <summary>
    /// Marks a method of a user library
    /// as a user string function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
    public sealed class UdaUserFunctionAttribute : Attribute
    {
        /// <summary>
        /// Copied into UdaFunctionInfo during Initialize. It stays null unless set on the
        /// attribute.
        /// </summary>
        public string ReturnValueDescription { get; set; }
        
        public string ParameterDescriptions { get; set; }
        
    }
}
