/*
 * Shows a small fixed modal dialog with the tally of the given units: how many voted PRO, PROTI
 * and ZDRŽEL, plus voted cards against all cards. The text is built once in the constructor, so
 * votes changed while the window is open are not reflected.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HS125
{
    public sealed class ResultsForm : Form
    {
        public ResultsForm(List<VotingUnit> units)
        {
            Text = "Okno výsledků";

            // Dialogové chování
            StartPosition   = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            MinimizeBox     = false;
            ShowInTaskbar   = false;

            ClientSize = new Size(300, 200);
            Font = SystemFonts.MessageBoxFont;

            // Počty jednotek (ne vážené metry)
            int Count(VoteKind k) => units.Count(u => u.Vote == k);

            // Units without a vote fall into none of the three kinds but still count in the total,
            // e.g. 3 votes among 125 cards shows "3 / 125".
            var lblResults = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16, 16, 16, 0),
                Font = new Font(Font.FontFamily, Font.Size + 2F, FontStyle.Regular),
                Text =
                    "PRO: " + Count(VoteKind.Pro) + "\r\n" +
                    "PROTI: " + Count(VoteKind.Proti) + "\r\n" +
                    "ZDRŽEL: " + Count(VoteKind.Zdrzel) + "\r\n" +
                    "\r\n" +
                    "Celkem hlasů: " + units.Count(u => u.HasVote) + " / " + units.Count
            };

            var btnOk = new Button
            {
                Text = "OK",
                AutoSize = true,
                MinimumSize = new Size(96, 0),
                Anchor = AnchorStyles.Right,
                DialogResult = DialogResult.OK
            };

            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                AutoSize = true,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(16, 8, 16, 12)
            };
            buttons.Controls.Add(btnOk);

            // The label is added before the bottom-docked panel, so the panel claims the bottom
            // edge and the Fill label takes the remaining space.
            Controls.Add(lblResults);
            Controls.Add(buttons);
            // OK is both accept and cancel button, so Enter and Escape each close the dialog with
            // DialogResult.OK.
            AcceptButton = btnOk;
            CancelButton = btnOk;
        }
    }
}
