/*
 * Two static helpers: one gets a new transfer id from the id service and reports a failure through
 * the mail item's error dialog, and one creates the temp folder when it is missing.
 */
using OutlookAddIn1.Mail;
using OutlookAddIn1.Properties;
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using OutlookAddIn1.Restore;
using System.IO;

namespace OutlookAddIn1.GeneratorFile
{
    class Generator
    {
        public static string GenerateTransferId(CaldeDorMailItem fMailItem)
        {
            // .Result blocks the calling thread until the id request finishes.
            Result<string> transferId = Api.TransferIdCreator.GenerateID().Result;
            if (transferId.IsError())
            {
                fMailItem.ErrorDialog.Create(Text.error, transferId.GetErrorMessage()).DialogShow();
                fMailItem.ErrorDialog.Dispose();
                // An empty string stands for no id, so callers must check for it.
                return "";
            }
            return transferId.GetValue();
        }

        public static void CreateTempDirectory()
        {
            if (!Directory.Exists(FileLocations.FC_TEMP_FOLDER))
            {
                Directory.CreateDirectory(FileLocations.FC_TEMP_FOLDER);
                EventLogger.LogInfo("Temp directory has been created:" + FileLocations.FC_TEMP_FOLDER);
            }
        }
    }
}
