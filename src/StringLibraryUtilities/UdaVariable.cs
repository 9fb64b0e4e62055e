/*
 * Mutable holder for one string Value, accepted as a function parameter type.
 */
using System;

namespace Keysight.N5467X.StringLibraryUtilities
{
    public class UdaVariable
    {
        public String Value { get; set; } 
    }
}
