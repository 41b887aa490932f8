/*
 * Shows a fixed-size diagnostic window that compares the fingerprint read from this machine with
 * the one stored in the license file, alongside the scores, status text and demo flag. The
 * constructor builds a four-row table holding two list views, a read-only text box and an OK
 * button. The Load event then fills them from AppState. Values are read once when the form loads,
 * so later changes to AppState are not shown while it stays open.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HS125
{
    internal sealed class DeviceDebugForm : Form
    {
        private readonly ListView _lvLoaded = new ListView();
        private readonly ListView _lvFile = new ListView();
        private readonly TextBox _txtState = new TextBox();
        private readonly Button _btnOk = new Button();

        public DeviceDebugForm()
        {
            Text = "Registrace – diagnostika zařízení";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(620, 720);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = true;

            // Layout
            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 4,
                Padding = new Padding(12)
            };
            // Rows: Loaded params, File params, STATE, OK (fixed size)
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 43f));   // Loaded
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 43f));   // File
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 14f));  // STATE
            // The absolute 48 px button row is reserved first, and the three percent rows share
            // the remaining height in the ratio 43:43:14.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 48f));    // OK
            Controls.Add(root);

            var grpLoaded = new GroupBox { Text = "Načtené hodnoty", Dock = DockStyle.Fill, Padding = new Padding(10) };
            root.Controls.Add(grpLoaded, 0, 0);

            var grpFile = new GroupBox { Text = "Hodnoty ze souboru", Dock = DockStyle.Fill, Padding = new Padding(10) };
            root.Controls.Add(grpFile, 0, 1);

            var grpState = new GroupBox { Text = "STAV", Dock = DockStyle.Fill, Padding = new Padding(10) };
            root.Controls.Add(grpState, 0, 2);

            ConfigureListView(_lvLoaded);
            ConfigureListView(_lvFile);

            grpLoaded.Controls.Add(_lvLoaded);
            grpFile.Controls.Add(_lvFile);

            _txtState.Dock = DockStyle.Fill;
            _txtState.Font = new Font(this.Font.FontFamily, 10f, FontStyle.Regular);
            _txtState.Multiline = true;
            _txtState.ReadOnly = true;
            _txtState.ScrollBars = ScrollBars.Vertical;
            _txtState.BorderStyle = BorderStyle.None;
            _txtState.BackColor = SystemColors.Window;
            grpState.Controls.Add(_txtState);

            // OK button (no Cancel)
            var pnlButtons = new Panel { Dock = DockStyle.Fill };
            root.Controls.Add(pnlButtons, 0, 3);

            _btnOk.Text = "OK";
            _btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _btnOk.Size = new Size(110, 30);
            // This first position uses the panel's size before layout has run; the Resize handler
            // below moves the button once the table has sized the panel.
            _btnOk.Location = new Point(pnlButtons.Width - _btnOk.Width, pnlButtons.Height - _btnOk.Height);
            _btnOk.Click += (_, __) => Close();
            pnlButtons.Controls.Add(_btnOk);
            pnlButtons.Resize += (_, __) =>
            {
                // Keeps the button flush right and vertically centered whenever the panel is
                // resized.
                _btnOk.Location = new Point(pnlButtons.Width - _btnOk.Width, (pnlButtons.Height - _btnOk.Height)/2);
            };

            // Fill on show
            Load += (_, __) => Populate();
        }

        private static void ConfigureListView(ListView lv)
        {
            lv.Dock = DockStyle.Fill;
            lv.View = View.Details;
            lv.FullRowSelect = true;
            lv.GridLines = true;
            lv.HideSelection = false;

            lv.Columns.Add("Název", 220, HorizontalAlignment.Left);
            lv.Columns.Add("Hodnota", 350, HorizontalAlignment.Left);
        }

        private void Populate()
{
    _lvLoaded.Items.Clear();
    _lvFile.Items.Clear();

    var loaded = AppState.LoadedFingerprint;
    var file = AppState.FileFingerprint;

    AddFingerprintRows(_lvLoaded, loaded);
    AddFingerprintRows(_lvFile, file);

    // The scores are null until a comparison has run, for example when license.dat is missing, and
    // then show as N/A. Otherwise they are formatted to one decimal place using the current
    // culture's separator.
    var match = AppState.MatchPercent is null ? "N/A" : $"{AppState.MatchPercent.Value:0.0} %";
    var change = AppState.ChangePercent is null ? "N/A" : $"{AppState.ChangePercent.Value:0.0} %";
    var demo = AppState.DEMO ? "true" : "false";

    _txtState.Text =
        $"Shoda (vážené skóre): {match}\r\n" +
        $"Změna (vážené skóre): {change}\r\n" +
        $"Status: {AppState.DeviceStatus}\r\n" +
        $"DEMO: {demo}";
}


        private static void AddFingerprintRows(ListView lv, DeviceFingerprint? fp)
        {
            // A missing fingerprint produces a single placeholder row with an empty value column
            // instead of an empty list.
            if (fp == null)
            {
                lv.Items.Add(new ListViewItem(new[] { "(není k dispozici)", "" }));
                return;
            }

            // Rows follow the weight order in DeviceGuard.FieldWeights, not the JSON property
            // order.
            Add(lv, "CspUuid", fp.CspUuid);
            Add(lv, "BaseBoardSerial", fp.BaseBoardSerial);
            Add(lv, "CspIdentifyingNumber", fp.CspIdentifyingNumber);
            Add(lv, "BiosSerial", fp.BiosSerial);
            Add(lv, "CpuProcessorId", fp.CpuProcessorId);
            Add(lv, "WindowsMachineGuid", fp.WindowsMachineGuid);
        }

        private static void Add(ListView lv, string name, string? value)
        {
            // Null values show as empty cells; the array gives the item text followed by its
            // single sub-item.
            lv.Items.Add(new ListViewItem(new[] { name, value ?? "" }));
        }

    }
}
