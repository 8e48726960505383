/*
 * Tracks files attached through the ribbon: their names, a filename manager and their combined
 * size, under a random ID that is set once per instance.
 */
using OutlookAddIn1.Utilities;
using System.Collections.Generic;

namespace OutlookAddIn1.Attachment
{
    public class RibbonAttachmentManager
    {
        public long TotalSizeRibbonAttachments { get; set; }
        public List<string> RibbonFileNames { get; set; } = new List<string>();
        public FilenameManager FilenameManager { get; set; } = new FilenameManager();
        public string ID { get; set; }

        public RibbonAttachmentManager()
        {
            ID = RandomGenerator.GenerateRandomID();
            EventLogger.LogDebug("Constructing new RibbonAttachmentManager with ID: " + ID);
        }

        public void ResetInterceptedAttachments()
        {
            // New instances replace the old ones rather than clearing them, so lists held
            // elsewhere keep their contents; the ID is left unchanged.
            RibbonFileNames = new List<string>();
            FilenameManager = new FilenameManager();
            TotalSizeRibbonAttachments = 0;
            EventLogger.LogDebug("RibbonAttachmentManager's values are reset");
        }
    }
}
