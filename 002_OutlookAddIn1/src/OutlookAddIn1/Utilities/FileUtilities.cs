using OutlookAddIn1.Restore;
using System;
using System.IO;

namespace OutlookAddIn1.Utilities
{
    /// <summary>
    /// Clean-up of the add-in's temporary folders. Failures are logged and never thrown, so a
    /// locked file does not stop a send.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// Empties the folders where a send keeps its copies of attachments, the message copy and
        /// the placeholder files; the folders stay.
        /// </summary>
        public static void CleanUpTempFiles()
        {
            EmptyDirectory(FileLocations.FC_TEMP_FOLDER);
            EmptyDirectory(FileLocations.FC_FOLDER);
        }

        /// <summary>
        /// Deletes the files left loose in the folder that holds the attachments kept for restoring
        /// sent mails; each transfer's own folder stays until its restore or failure removes it, so
        /// mails still waiting for their restore keep their files.
        /// </summary>
        public static void CleanUpRestoreDirectory()
        {
            EmptyDirectory(FileLocations.RESTORE_FOLDER, false);
        }

        /// <summary>
        /// Deletes the folder with everything in it; a missing folder is fine.
        /// </summary>
        public static void RecursiveDelete(DirectoryInfo directory)
        {
            try
            {
                if (directory.Exists)
                {
                    directory.Delete(true);
                    EventLogger.LogDebug("Deleted folder: " + directory.FullName);
                }
            }
            catch (Exception e)
            {
                EventLogger.LogError("Could not delete folder " + directory.FullName + ": " + e.Message);
            }
        }

        private static void EmptyDirectory(string path, bool withFolders = true)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                return;
            }
            try
            {
                foreach (FileInfo file in directory.GetFiles())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogError("Could not delete file " + file.FullName + ": " + e.Message);
                    }
                }
                if (withFolders)
                {
                    foreach (DirectoryInfo subdirectory in directory.GetDirectories())
                    {
                        RecursiveDelete(subdirectory);
                    }
                }
                EventLogger.LogDebug("Emptied folder: " + path);
            }
            catch (Exception e)
            {
                EventLogger.LogError("Could not empty folder " + path + ": " + e.Message);
            }
        }
    }
}
