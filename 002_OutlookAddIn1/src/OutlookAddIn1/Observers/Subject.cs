namespace OutlookAddIn1.Observers
{
    /// <summary>
    /// Keeps a list of observers and tells each of them about a change; the Ribbon is the subject.
    /// </summary>
    public interface Subject
    {
        void RegisterObserver(Observer o);

        void RemoveObserver(Observer o);

        void NotifyObservers();
    }
}
