/*
 * Static Paint handlers that draw a light gray outline around a control and horizontal lines
 * across it at fixed fractions of its height. Each handler casts sender to Control, so it must be
 * attached to a control's Paint event. The three divider handlers only differ in their fraction
 * and share one line-drawing helper.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn1.Utilities
{
    class PaintUtilities
    {
        public static void PaintFormBorder(object sender, PaintEventArgs e)
        {
            Pen pen = new Pen(Color.FromArgb(216, 216, 216), 0.5f);

            // DrawRectangle spans width + 1 pixels, so shrinking by one keeps the right and bottom
            // edges visible: a 200x100 control gives a 199x98 rectangle reaching pixels 0 to 199
            // and 0 to 99.
            Rectangle rect = new Rectangle(0, 0, ((Control)sender).Width - 1, ((Control)sender).Height - 1);

            e.Graphics.DrawRectangle(pen, rect);
            pen.Dispose();
        }

        public static void PaintTopDivider(object sender, PaintEventArgs e)
        {
            // Convert.ToInt32 rounds to the nearest integer rather than truncating: a
            // 210-pixel-high control gives 31.5, which rounds to 32.
            int height = System.Convert.ToInt32(0.15 * ((Control)sender).Height);

            Point start = new Point(0, height);
            Point end = new Point(((Control)sender).Width, height);

            paintDivider(start, end, e);
        }

        public static void PaintMiddleDivider(object sender, PaintEventArgs e)
        {
            int height = System.Convert.ToInt32(0.472 * ((Control)sender).Height);

            Point start = new Point(0, height);
            Point end = new Point(((Control)sender).Width, height);

            paintDivider(start, end, e);
        }

        public static void PaintBottomDivider(object sender, PaintEventArgs e)
        {
            int height = System.Convert.ToInt32(0.8618 * ((Control)sender).Height);

            Point start = new Point(0, height);
            Point end = new Point(((Control)sender).Width, height);

            paintDivider(start, end, e);
        }

        private static void paintDivider(Point start, Point end, PaintEventArgs e)
        {
            Pen pen = new Pen(Color.FromArgb(216, 216, 216), 0.5f);

            e.Graphics.DrawLine(pen, start, end);
            pen.Dispose();
        }
    }
}
