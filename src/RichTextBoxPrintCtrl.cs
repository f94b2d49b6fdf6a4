using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace SetupBootstrapper
{
    /// <summary>
    /// A RichTextBox that prints its text page by page, drawn with the control's font inside the
    /// page margins.
    /// </summary>
    public class RichTextBoxPrintCtrl : RichTextBox
    {
        /// <summary>
        /// Draws as much of the text from charFrom up to charTo as fits on the page and returns
        /// the index of the first character that did not fit (charTo when all of it did).
        /// </summary>
        public int Print(int charFrom, int charTo, PrintPageEventArgs e)
        {
            string text = this.Text.Substring(charFrom, charTo - charFrom);
            // The page is drawn in points; the margins are given in hundredths of an inch.
            e.Graphics.PageUnit = GraphicsUnit.Point;
            RectangleF area = new RectangleF(e.MarginBounds.X * 0.72f, e.MarginBounds.Y * 0.72f, e.MarginBounds.Width * 0.72f, e.MarginBounds.Height * 0.72f);
            int charsFitted, linesFilled;
            e.Graphics.MeasureString(text, this.Font, area.Size, StringFormat.GenericTypographic, out charsFitted, out linesFilled);
            e.Graphics.DrawString(text.Substring(0, charsFitted), this.Font, Brushes.Black, area, StringFormat.GenericTypographic);
            return charFrom + charsFitted;
        }
    }
}
