/*
 * Paints a group box frame in a configurable color and breaks the top edge where the title sits.
 * Base painting is not invoked, so the background, all four edges and the title are drawn here on
 * every paint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HS125
{
    public class ColoredGroupBox : GroupBox
    {
        public Color BorderColor { get; set; } = Color.Black;

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clear background
            e.Graphics.Clear(this.BackColor);

            // Measure title so we can insert it into the border line
            var textSize = TextRenderer.MeasureText(this.Text, this.Font);
            int textX = 10;
            int textY = 0;
            int gapStart = textX;
            int gapEnd = textX + textSize.Width;

            // The top edge runs through the vertical middle of the title, so with a 16 px tall
            // title it sits at y = 8.
            int borderY = textSize.Height / 2;

            int left = 0;
            int top = borderY;
            int right = this.Width - 1;
            int bottom = this.Height - 1;

            using (var pen = new Pen(this.BorderColor))
            {
                // Left side
                e.Graphics.DrawLine(pen, left, top, left, bottom);

                // Bottom
                e.Graphics.DrawLine(pen, left, bottom, right, bottom);

                // Right
                e.Graphics.DrawLine(pen, right, bottom, right, top);

                // Top line with gap for text
                e.Graphics.DrawLine(pen, left, top, gapStart - 2, top);
                // A 2 px margin on each side keeps the line off the text; for a title 80 px wide
                // the gap spans x = 8 to 92.
                e.Graphics.DrawLine(pen, gapEnd + 2, top, right, top);
            }

            // Draw the text over the border
            var rect = new Rectangle(textX, textY, textSize.Width, textSize.Height);
            TextRenderer.DrawText(e.Graphics, this.Text, this.Font, rect, this.ForeColor, this.BackColor, TextFormatFlags.Left);
        }
    }
}
