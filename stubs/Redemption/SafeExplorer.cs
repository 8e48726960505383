// Stands in for SafeExplorer of the Redemption library (Interop.Redemption): reaches into an
// Outlook Explorer, here to send the reply being written in its reading pane.

using System;

namespace Redemption
{
    public class SafeExplorer
    {
        /// <summary>
        /// The Outlook Explorer to work on.
        /// </summary>
        public object Item { get; set; }

        /// <summary>
        /// Sends the Explorer's active inline response.
        /// </summary>
        public void ActiveInlineResponseSend()
        {
            if (Item == null)
            {
                throw new InvalidOperationException("SafeExplorer.Item is not set.");
            }
            object response = OutlookObject.Get(Item, "ActiveInlineResponse");
            if (response == null)
            {
                throw new InvalidOperationException("The explorer has no active inline response.");
            }
            OutlookObject.Call(response, "Send");
        }
    }
}
