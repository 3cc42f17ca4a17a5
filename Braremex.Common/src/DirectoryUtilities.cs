/*
 * Walks up an existing directory path a given number of levels, returning null when a level is
 * missing or when the root has no parent.
 */
namespace Braremex.Common
{
    using System.IO;

    public static class DirectoryUtilities
    {
        public static string GetParentDirectory(string directory, int times)
        {
            string directoryToCheck = directory;

            // Two steps from C:\a\b\c give C:\a, and zero or negative steps return the input
            // unchanged without checking that it exists.
            for (int i = 0; i < times; i++)
            {
                if (!Directory.Exists(directoryToCheck))
                {
                    return null;
                }

                DirectoryInfo parent = Directory.GetParent(directoryToCheck);
                if (parent == null)
                {
                    return null;
                }

                directoryToCheck = parent.FullName;
            }

            return directoryToCheck;
        }
    }
}
