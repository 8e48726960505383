// Stands in for RDOSession of the Redemption library (Interop.Redemption): the session that
// works on Outlook's own MAPI session, which the caller hands over through MAPIOBJECT.

using System;

namespace Redemption
{
    public class RDOSession
    {
        /// <summary>
        /// Outlook's session (Application.Session.MAPIOBJECT): the Outlook NameSpace whose
        /// folders and current user this session uses.
        /// </summary>
        public object MAPIOBJECT { get; set; }

        /// <summary>
        /// The user logged on to the session, taken from the NameSpace's CurrentUser.
        /// </summary>
        public RDOAddressEntry CurrentUser
        {
            get
            {
                object user = OutlookObject.Get(NameSpace, "CurrentUser");
                return new RDOAddressEntry((string)OutlookObject.Get(user, "Name"));
            }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return new RDOFolder(OutlookObject.Call(NameSpace, "GetDefaultFolder", (int)FolderType));
        }

        /// <summary>
        /// Gives the Redemption object for an Outlook item: an RDOMail working on that item.
        /// </summary>
        public dynamic GetRDOObjectFromOutlookObject(object outlookObject)
        {
            if (outlookObject == null)
            {
                throw new ArgumentNullException(nameof(outlookObject));
            }
            return new RDOMail(outlookObject);
        }

        private object NameSpace
        {
            get
            {
                if (MAPIOBJECT == null)
                {
                    throw new InvalidOperationException("The session is not logged on: set MAPIOBJECT to Outlook's session first.");
                }
                return MAPIOBJECT;
            }
        }
    }
}
