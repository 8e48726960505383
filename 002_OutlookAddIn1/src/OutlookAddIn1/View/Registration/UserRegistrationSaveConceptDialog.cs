using System.Windows.Forms;

namespace OutlookAddIn1.View.Registration
{
    /// <summary>
    /// Tells the user that the message could not be sent and is kept in the drafts folder. It
    /// saves nothing itself: the caller saves the draft. OK closes it with DialogResult.OK.
    /// </summary>
    public class UserRegistrationSaveConceptDialog : ChoiceDialog
    {
        public UserRegistrationSaveConceptDialog()
        {
            SetTexts(Properties.Text.SaveConceptTitle, Properties.Text.SaveConcept);
            Button okButton = AddButton(Properties.Text.ok, DialogResult.OK);
            AcceptButton = okButton;
            CancelButton = okButton;
        }
    }
}
