/*
 * Draws a Windows Forms button clipped to the ellipse that fills its client area.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OutlookAddIn1.CustomComponent.Trackbar
{
   
    public class RoundButton : Button
    {
        protected override void OnPaint(PaintEventArgs e)
        {                       
            GraphicsPath graphicsPath = new GraphicsPath();
            graphicsPath.AddEllipse(0, 0, ClientSize.Width, ClientSize.Height);
            // Rebuilt on every paint, so the shape follows size changes.
            Region = new Region(graphicsPath);
            graphicsPath.Dispose();
            base.OnPaint(e);
        }
    }
}
