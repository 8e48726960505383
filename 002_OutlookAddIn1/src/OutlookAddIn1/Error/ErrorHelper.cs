/*
 * Reports attachments of zero size: the file names and their count go to the event log, and a
 * modal error dialog lists the names under a singular or plural message, disposed once closed.
 */
using OutlookAddIn1.Properties;
using OutlookAddIn1.Utilities;
using System.Collections.Generic;

namespace OutlookAddIn1.Error
{
    public class ErrorHelper
    {
        public static void Show0KbError(List<string> filenameList)
        {
            EventLogger.LogList(filenameList.Count.ToString() + " invalid attachment(s) added.", filenameList);
            string errorMessage = "";
            // Two or more names get the plural text with the count; one name, or none, gets the
            // singular text.
            if (filenameList.Count > 1)
            {
                errorMessage = string.Format(Text.multiple0KbFiles, filenameList.Count);
            } else
            {
                errorMessage = Text.single0KbFile;
            }
            using (var dialog = new OutlookAddIn1.View.Error.ErrorDialog())
            {
                dialog.Create(Text.invalidAttachment, errorMessage)
                    .AddWord(filenameList)
                    .ShowDialog();
            }
        }
    }
}
