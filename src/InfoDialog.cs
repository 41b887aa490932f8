/*
 * Shows a fixed-size information dialog with an icon, product text and two buttons. Registrace
 * opens a RegistrationForm modally on top of it, and OK closes the dialog with DialogResult.OK. A
 * top table lays out the icon and text, and a bottom table pushes the buttons to opposite edges.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HS125
{
    public sealed class InfoDialog : Form
    {
        private readonly Button _btnOk;
        private readonly Button _btnReg;

        public InfoDialog()
        {
            Text = "HS125";

            // Dialogové chování
            StartPosition   = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            MinimizeBox     = false;
            ShowInTaskbar   = false;

            // Equal minimum and maximum sizes pin the window at 380 × 320 whatever the scaling or
            // content.
            MinimumSize = new Size(380, 320);
            MaximumSize = new Size(380, 320);

            AutoScaleMode = AutoScaleMode.Font;
            Font = SystemFonts.MessageBoxFont;

            // Text pod ikonou
            var icon = new PictureBox
            {
                Image = SystemIcons.Information.ToBitmap(),
                SizeMode = PictureBoxSizeMode.CenterImage,
                Size = new Size(32,32),
                Margin = new Padding(16, 18, 12, 0)
            };

            // A zero height in MaximumSize means no height limit, so the text wraps at 520 px wide
            // and grows downward.
            var lblInfo = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(520, 0),
                Text =
"Hlasovací systém HS125\r\n" +
"Verze: 2.3.14\r\n" +
"\r\n" +
"Maximální počet jednotek: 125\r\n" +
"Režim hlasování: PRO / PROTI / ZDRŽEL SE\r\n" +
"\r\n" +
"Tento program slouží k centrálnímu řízení hlasování\r\n" +
"a sběru výsledků z hlasovacích jednotek.\r\n" +
"\r\n" +
"Kontakt: kontakt@hlasovani.example\r\n" +
"\r\n" +
"© Všechna práva vyhrazena 2025 ©",
                Margin = new Padding(0, 18, 16, 0)
            };

            var root = new TableLayoutPanel
            {
                Dock         = DockStyle.Top,
                ColumnCount  = 2,
                RowCount     = 1,
                Padding      = new Padding(0),
                Margin       = new Padding(0),
                AutoSize     = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink
            };
            // The icon column takes only its content width, and the text column fills the rest.
            root.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.Controls.Add(icon, 0, 0);
            root.Controls.Add(lblInfo, 1, 0);

            _btnReg = new Button
            {
                Text = "Registrace",
                AutoSize = true,
                MinimumSize = new Size(96, 0)
            };
            // The registration form is owned by this dialog and disposed when it closes; this
            // handler returns only after it is dismissed.
            _btnReg.Click += (_, __) =>
            {
                using var dlg = new RegistrationForm();
                dlg.ShowDialog(this);
            };

            _btnOk = new Button
            {
                Text = "OK",
                AutoSize = true,
                MinimumSize = new Size(96, 0),
                DialogResult = DialogResult.OK
            };

            var buttons = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(16, 8, 16, 12),
                ColumnCount = 3,
                RowCount = 1
            };

            // The stretching middle column pushes Registrace to the left edge and OK to the right.
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            buttons.Controls.Add(_btnReg, 0, 0);
            buttons.Controls.Add(_btnOk,     2, 0);

            // root docks to the top and buttons to the bottom, so they share the fixed client area
            // without overlapping.
            Controls.Add(root);
            Controls.Add(buttons);
            // Enter and Esc both trigger OK, whose DialogResult closes the dialog, so the dialog
            // has no separate cancel result.
            AcceptButton = _btnOk;
            CancelButton = _btnOk;

            AutoSize = false;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(0);
        }
    }
}
