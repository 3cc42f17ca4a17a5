/*
 * Replaces every backslash in a string with a forward slash, so a\b becomes a/b.
 */
namespace Braremex.Domain.ExtentionMethods
{
    public static class StringExtentionMethods
    {
        public static string ConvertToForwardSlashes(this string input)
        {
            return input.Replace("\\", "/");
        }
    }
}
