using System;

namespace Keysight.N5467X.StringLibraryUtilities
{
    /// <summary>
    /// Marks a property of a user library
    /// as a user string property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
    public sealed class UdaUserPropertyAttribute : Attribute
    {
        /// <summary>
        /// Copied into UdaPropertyInfo during Initialize. It is null when not set.
        /// </summary>
        public string ValueDescription { get; set; }
    }
}
