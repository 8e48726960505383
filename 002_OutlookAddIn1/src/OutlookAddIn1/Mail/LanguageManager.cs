namespace OutlookAddIn1.Mail
{
    /// <summary>
    /// Home of the language helpers for mail texts. It declares nothing named like the
    /// Properties.Text members, which are imported beside it with using static.
    /// </summary>
    public static class LanguageManager
    {
    }
}
