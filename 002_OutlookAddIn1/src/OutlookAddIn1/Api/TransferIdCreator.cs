/*
 * Produces a transfer id that the server accepts as valid. It retries with fresh random ids and,
 * if none passes, gives up with an error Result.
 */
using OutlookAddIn1.Sys;
using OutlookAddIn1.Utilities;
using System;
using System.Threading.Tasks;

namespace OutlookAddIn1.Api
{
    public  class TransferIdCreator
    {
        public async static Task<Result<String>> GenerateID() {
            EventLogger.LogDebug("Generating CaldeDor Id.", "");
            // Check if generated ID is unique
            var id = RandomGenerator.GenerateTransferId();
            int checkCntr = 0;
            // ConfigureAwait(false) lets the rest of the method continue on a thread-pool thread;
            // nothing after the await touches Outlook objects.
            bool isValid = await APIManager.CheckId(id).ConfigureAwait(false);
            // The loop allows one first check plus up to five retries, so at most six ids are
            // tried before the method fails.
            while (!isValid && checkCntr < 5)
            {
                EventLogger.LogDebug("Not a valid Id, trying again", "");
                id = RandomGenerator.GenerateTransferId();
                checkCntr++;
                isValid = await APIManager.CheckId(id).ConfigureAwait(false);
            }
            if (!isValid)
            {
                EventLogger.LogError("CaldeDor: Unable to create unique Token, cancelling transfer! \nPlease inform your system administrator to call CaldeDor support.", "");
                return Result<string>.Error("CaldeDor: Unable to create unique Token, cancelling transfer! \nPlease inform your system administrator to call CaldeDor support.");
            }
            EventLogger.LogDebug("Valid Id created: " + id,"");
            return Result<string>.Success(id);
        }
    }
}
