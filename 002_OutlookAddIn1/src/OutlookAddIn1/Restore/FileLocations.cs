/*
 * Fixed folder paths under the user's temp directory. Each ends in a backslash, so callers append
 * file names or subfolders directly.
 */
using System.IO;

namespace OutlookAddIn1.Restore
{
    public class FileLocations
    {
        public static readonly string RESTORE_FOLDER = Path.GetTempPath() + "fc_restore\\";
        public static readonly string FC_TEMP_FOLDER_SENT_ITEM_COPY = Path.GetTempPath() + "fc_temp_sent_item\\";
        public static readonly string FC_TEMP_FOLDER = Path.GetTempPath() + "fc_temp\\";
        public static readonly string FC_FOLDER = Path.GetTempPath() + "fc\\";
    }
}
