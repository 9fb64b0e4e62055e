/*
 * Two public string constants naming a required class and namespace.
 */
namespace Keysight.N5467X.StringLibraryUtilities
{
    public static class Constants
    {
        public const string RequiredClassName     = "UdaStringLibrary";
        
        public const string RequiredNamespaceName = "N5467A.UdaUserLibrary";
    }
}
