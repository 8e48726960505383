/*
 * Lays out one row as a three-column table: the address label, a fixed caption and the number box.
 * Every edit in the box is copied into MobileNumber, so the caller reads plain strings without
 * touching the controls.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1
{
    /// <summary>
    /// One recipient in the RecipientsView: the mail address and a box for its mobile number.
    /// MobileNumber follows the box as the user types and stays readable after the view is
    /// disposed.
    /// </summary>
    public class contactRow : UserControl
    {
        public contactRow(string mailAddress, string mobileNumber)
        {
            this.mailAddress = mailAddress;
            // A null number is stored as empty, so the box and the property start out equal.
            MobileNumber = mobileNumber ?? string.Empty;

            SuspendLayout();
            Name = "contactRow";
            Height = 30;

            var addressLabel = new Label
            {
                Text = mailAddress,
                AutoEllipsis = true,
                TextAlign = ContentAlignment.MiddleLeft,
                UseMnemonic = false,
                Anchor = AnchorStyles.Left | AnchorStyles.Right
            };
            var mobileLabel = new Label
            {
                Text = Properties.Text.mobielNr,
                AutoSize = true,
                UseMnemonic = false,
                Anchor = AnchorStyles.Left
            };
            var mobileBox = new TextBox
            {
                Text = MobileNumber,
                Anchor = AnchorStyles.Left | AnchorStyles.Right
            };
            // The box's Text was set in its initializer before this handler is attached, so the
            // handler fires only for the user's later edits.
            mobileBox.TextChanged += (sender, e) => MobileNumber = mobileBox.Text;

            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 1,
                Margin = new Padding(0)
            };
            // The address and number columns share the width left after the caption column in a 55
            // to 45 ratio. For example, with 200 pixels left over, the address gets 110 and the
            // box gets 90.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.Controls.Add(addressLabel, 0, 0);
            layout.Controls.Add(mobileLabel, 1, 0);
            layout.Controls.Add(mobileBox, 2, 0);
            Controls.Add(layout);
            ResumeLayout();
        }

        public string mailAddress { get; }

        public string MobileNumber { get; private set; }
    }
}
