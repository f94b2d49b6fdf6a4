/*
 * Owns a transparent WinForms Panel that always paints two text strings at fixed offsets. While
 * shown, it also paints a rounded, vertically gradient-filled box behind them. Callers add
 * SelectionPanel to a form and use Show, Hide and UpdateText, which change the enabled flag or the
 * strings and then call Refresh so the Paint handler redraws from that state.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    public class SelectionRect
    {
        /// <summary>
        /// Created once by initPanels in the constructor; the getter hands it to the caller for
        /// placement on a form.
        /// </summary>
        private Panel selectionPanel;
        public Panel SelectionPanel
        {
            get { return selectionPanel; }
        }

        private string text1;
        private string text2;

        /// <summary>
        /// Starts false, so a new instance draws only the two texts until Show is called.
        /// </summary>
        private bool enabled;
        public SelectionRect(Point loc, Size size, string text1, string text2)
        {
            enabled = false;
            this.text1 = text1;
            this.text2 = text2;
            initPanels(loc, size);           
        }

        private void initPanels(Point loc, Size size)
        {            
            selectionPanel = new Panel();
            selectionPanel.Location = loc;
            selectionPanel.BackColor = Color.Transparent;
            selectionPanel.Name = "range";
            selectionPanel.Size = size;
            selectionPanel.TabIndex = 0;
            // All drawing happens in this handler, so every state change must be followed by
            // Refresh to become visible.
            selectionPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);            
        }

        public void UpdateText(string upText1, string upText2)
        {
            this.text1 = upText1;
            this.text2 = upText2;
            selectionPanel.Refresh();
        }

        public void Show()
        {
            enabled = true;
            selectionPanel.Refresh();
            
        }
        public void Hide()
        {
            // Skips the repaint when the box is already hidden.
            if(enabled)
            { 
            enabled = false;
            selectionPanel.Refresh();  
            }
        }
        
        private void panel_Paint(object sender, PaintEventArgs e)
        {
            // The box is painted before the strings so the text stays on top of the gradient.
            if (enabled)
            { 
                drawRect(e);
            }
            using (Font font1 = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point))  
            {                
                e.Graphics.DrawString(text1, font1, Brushes.Black, new Point(4, 2));
                // The second string always starts at x=230, whatever the length of the first.
                e.Graphics.DrawString(text2, font1, Brushes.Black, new Point(230, 2));
            }
        }

        private void drawRect(PaintEventArgs e)
        {

            // One pixel is taken off width and height so the outline's right and bottom edges fall
            // inside the panel, e.g. a 300x20 panel gives a 299x19 rectangle at (0,0).
            Rectangle rect = new Rectangle(0, 0, selectionPanel.Width - 1, selectionPanel.Height - 1);
            using (Brush brush = new LinearGradientBrush(rect, Color.White, SystemColors.GradientActiveCaption, 90f, true))
            using (Pen pen = new Pen(SystemColors.ActiveCaption))
                drawRoundRect(e.Graphics, pen, brush, rect, 3);

        }

        /// <summary>
        /// Builds one closed path of straight edges joined by quarter-circle arcs whose bounding
        /// squares are radius*2 wide, then fills it with the brush and outlines it with the pen.
        /// </summary>
        private void drawRoundRect(Graphics g, Pen p, Brush brush, Rectangle rect, float radius)
        {
            float x = rect.X;
            float y = rect.Y;
            float width = rect.Width;
            float height = rect.Height;



            GraphicsPath gp = new GraphicsPath();

            gp.AddLine(x + radius, y, x + width - (radius * 2), y);
            // Arcs run clockwise from 270, 0, 90 and 180 degrees for the top-right, bottom-right,
            // bottom-left and top-left corners; GraphicsPath joins each segment to the next.
            gp.AddArc(x + width - (radius * 2), y, radius * 2, radius * 2, 270, 90);
            gp.AddLine(x + width, y + radius, x + width, y + height - (radius * 2));
            gp.AddArc(x + width - (radius * 2), y + height - (radius * 2), radius * 2, radius * 2, 0, 90);
            gp.AddLine(x + width - (radius * 2), y + height, x + radius, y + height);
            gp.AddArc(x, y + height - (radius * 2), radius * 2, radius * 2, 90, 90);
            gp.AddLine(x, y + height - (radius * 2), x, y + radius);
            gp.AddArc(x, y, radius * 2, radius * 2, 180, 90);
            gp.CloseFigure();
            g.FillPath(brush, gp);
            g.DrawPath(p, gp);

            gp.Dispose();
        }
    }

}
