using System;
using System.Collections.Generic;
using System.IO;

namespace OutlookAddIn1.Attachment
{
    /// <summary>
    /// Hands out file names for one draft's placeholder files, so that files with the same name
    /// from different folders do not collide in the temporary folder.
    /// </summary>
    public class FilenameManager
    {
        private readonly HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the file name of the path, with " (1)", " (2)", ... before the extension when
        /// the name was handed out before.
        /// </summary>
        public string GetUniqueFilename(string fullPath)
        {
            string fileName = Path.GetFileName(fullPath);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            for (int i = 1; usedNames.Contains(fileName); i++)
            {
                fileName = name + " (" + i + ")" + extension;
            }
            usedNames.Add(fileName);
            return fileName;
        }
    }
}
