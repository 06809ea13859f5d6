/*
 * Names the two document kinds, a web site and a file, as string constants.
 */
namespace Oblatix.ManicTime.Shared.DocumentTracking
{
    public static class DocumentTypes
    {
        public const string WebSite = "WebSite";
        public const string File = "File";
    }
}
