namespace OutlookAddIn1
{
    /// <summary>
    /// Per-draft holder of recipient state, created with each mail wrapper and handed on when an
    /// inline draft pops out; the recipients themselves are kept by ContactManager.
    /// </summary>
    public class RecipientManager
    {
    }
}
