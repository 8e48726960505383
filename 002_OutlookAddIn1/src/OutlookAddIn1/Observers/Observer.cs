namespace OutlookAddIn1.Observers
{
    /// <summary>
    /// Receives the state changes of a Subject; the mail wrappers observe the Ribbon and are told
    /// when the ribbon has loaded.
    /// </summary>
    public interface Observer
    {
        void Update(bool value);
    }
}
