/*
 * Adds a Combine extension that joins two path strings through Path.Combine.
 */
namespace SolutionFactory.Services
{
    public static class StringExtentions
    {
        public static string Combine(this string value, string path)
        {
            return System.IO.Path.Combine(value, path);
        }
    }
}
