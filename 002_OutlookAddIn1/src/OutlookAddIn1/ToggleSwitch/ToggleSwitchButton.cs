/*
 * A CheckBox painted as a pill-shaped switch: the track is purple when checked and light gray when
 * not, with a white knob drawn at the right or left end.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OutlookAddIn1.ToggleSwitch
{
    public class ToggleSwitchButton : CheckBox
    {
        public ToggleSwitchButton()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            OnPaintBackground(e);

            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            using (GraphicsPath path = new GraphicsPath())
            {
                // The track is built from two half-circle arcs of diameter H joined into one
                // closed shape; for Height 24, H is 22.
                int H = Height - 2;
                path.AddArc(0, 0, H, H, 90, 180);
                path.AddArc(Width - H - 2, 0, H, H, -90, 180);
                path.CloseFigure();

                SolidBrush brush = new SolidBrush(Color.FromArgb(110, 33, 124));

                e.Graphics.FillPath(Checked ? brush : Brushes.LightGray, path);
                brush.Dispose();

                // The knob diameter is three quarters of H: with H = 22, D = 22 - 5 = 17, and the
                // top offset H / 8 is 2.
                int D = H - H / 4;
                int Y = D;
                // Continuing with D = 17 and Width 50, the checked knob starts at x = 50 - 21 = 29
                // and the unchecked knob at x = 4 - 2 = 2.
                Rectangle rect = Checked ? new Rectangle(Width - (D + D / 4), H / 8, D, Y) : new Rectangle(D / 4 - 2, H / 8, D, Y);

                e.Graphics.FillEllipse(Brushes.White, rect);
            }
        }
    }
}
