using System.Windows.Forms;

namespace OutlookAddIn1.View.Error
{
    /// <summary>
    /// Shown when the CaldeDor server cannot be reached at send. "Back to message" closes with
    /// DialogResult.Cancel (the send stops). Only where AllowFailedConnection is configured is
    /// "Send without using CaldeDor" offered, which closes with DialogResult.OK.
    /// </summary>
    public class NoConnectionDialog : ChoiceDialog
    {
        public NoConnectionDialog()
        {
            SetTexts(Properties.Text.sendingNotPossible, Properties.Text.noConnectionError);
            if (Config.Instance.AllowFailedConnection)
            {
                AddButton(Properties.Text.sendWithoutCaldedor, DialogResult.OK);
            }
            Button backButton = AddButton(Properties.Text.backToMessage, DialogResult.Cancel);
            AcceptButton = backButton;
            CancelButton = backButton;
            ActiveControl = backButton;
        }
    }
}
