/*
 * Shows a fixed-size dialog where the user enters an e-mail address, then writes an encrypted
 * registration file next to the program. The constructor builds a two-column table layout and
 * pre-fills the address from a file in the common application data folder. Pressing the button or
 * Enter checks the address with IsValidEmail, reads the fingerprint from
 * AppState.LoadedFingerprint and writes registrace.dat. Only after that file is written and the
 * confirmation box returns OK is the address saved for next time and both this form and its owner
 * closed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;

namespace HS125
{
    public sealed class RegistrationForm : Form
    {
        /// <summary>
        /// The single input field, filled in the constructor and read by CreateRegistrationFile.
        /// </summary>
        private readonly TextBox _txtEmail;
        /// <summary>
        /// Common application data is per machine rather than per user, so every account on the PC
        /// shares the remembered address. The folder may not exist until TrySaveEmail creates it.
        /// </summary>
        private static string RegEmailDir =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HS125");

        private static string RegEmailPath => Path.Combine(RegEmailDir, "reg_eml.dat");

        /// <summary>
        /// Returns the trimmed saved address, or null when the file is missing, holds only
        /// whitespace, or reading throws. On null the constructor falls back to an empty text box.
        /// </summary>
        private static string? TryLoadSavedEmail()
        {
            try
            {
                if (!File.Exists(RegEmailPath)) return null;
                string v = File.ReadAllText(RegEmailPath, Encoding.UTF8).Trim();
                return string.IsNullOrWhiteSpace(v) ? null : v;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the folder if needed and overwrites the file with the trimmed address. Any
        /// exception is caught and ignored, so a failed save never interrupts a registration that
        /// has already been written.
        /// </summary>
        private static void TrySaveEmail(string email)
        {
            try
            {
                Directory.CreateDirectory(RegEmailDir);
                File.WriteAllText(RegEmailPath, email.Trim(), Encoding.UTF8);
            }
            catch
            {
            }
        }

        public RegistrationForm()
        {
            Text = "Registrace";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 380);

            // MessageBoxFont can be null, so DefaultFont is the fallback. The intro label below
            // derives a font two points larger from this one.
            Font uiFont = SystemFonts.MessageBoxFont ?? DefaultFont;
            this.Font = uiFont;

            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16, 16, 16, 12),
                ColumnCount = 2,
                RowCount = 5
            };
            // Column 0 sizes itself to the E-mail label, and column 1 takes the remaining width,
            // which the text box, anchored left and right, stretches across.
            root.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); // spacer
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var lblIntro = new Label
            {
                Text =
                    "Registrace je platná pouze pro PC, ve kterém byla provedena registrace.\r\n" +
                    "Registrační soubor „registrace.dat“ slouží pro získání licenčního souboru.\r\n" +
                    "Pro použití programu v dalšího PC bude potřeba nový licenční soubor.\r\n" +
                    "Jakékoliv dotazi zasílejte na e-mail uvedený v infu.\r\n\r\n",
                AutoSize = true,
                Font = new Font(uiFont.FontFamily, uiFont.Size + 2F, uiFont.Style),
                MaximumSize = new Size(520, 0),
                Margin = new Padding(0, 0, 0, 10)
            };

            var lblEmail = new Label
            {
                Text = "E-mail",
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 6, 10, 6)
            };

            // Pre-filled by TryLoadSavedEmail, so the address from the last completed registration
            // reappears.
            _txtEmail = new TextBox
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(0, 3, 0, 6),
                Text = TryLoadSavedEmail() ?? ""
            };

            var lblHint = new Label
            {
                Text = "Zadejte platnou e-mailovou adresu.",
                AutoSize = true,
                ForeColor = SystemColors.GrayText,
                Margin = new Padding(0, 0, 0, 0)
            };

            var btnCreate = new Button
            {
                Text = "Vytvořit registraci (pro získání aktivačního souboru)",
                AutoSize = true,
                Anchor = AnchorStyles.None,
                Padding = new Padding(8, 4, 8, 4)
            };
            btnCreate.Click += (_, __) => CreateRegistrationFile();

            // Intro across top
            root.SetColumnSpan(lblIntro, 2);
            root.Controls.Add(lblIntro, 0, 0);

            // Email row
            root.Controls.Add(lblEmail, 0, 1);
            root.Controls.Add(_txtEmail, 1, 1);

            // Hint row
            root.SetColumnSpan(lblHint, 2);
            root.Controls.Add(lblHint, 0, 2);

            // Spacer row (keeps buttons at bottom even if form is taller)
            var spacer = new Panel { Dock = DockStyle.Fill };
            root.SetColumnSpan(spacer, 2);
            root.Controls.Add(spacer, 0, 3);

            // Button row (centered)
            var btnHost = new Panel { Dock = DockStyle.Fill, Height = 48 };
            btnHost.Controls.Add(btnCreate);
            // This first placement runs before layout, so it uses the panel's initial size. The
            // Resize handler below recenters the button once docking gives the panel its real
            // size. Math.Max keeps the button at the left or top edge, instead of a negative
            // offset, when it is larger than the panel.
            btnCreate.Location = new Point(
                Math.Max(0, (btnHost.Width - btnCreate.Width) / 2),
                Math.Max(0, (btnHost.Height - btnCreate.Height) / 2));

            btnHost.Resize += (_, __) =>
            {
                btnCreate.Location = new Point(
                    Math.Max(0, (btnHost.Width - btnCreate.Width) / 2),
                    Math.Max(0, (btnHost.Height - btnCreate.Height) / 2));
            };

            root.SetColumnSpan(btnHost, 2);
            root.Controls.Add(btnHost, 0, 4);

            Controls.Add(root);
            // Enter in the text box runs the same CreateRegistrationFile handler as a click.
            AcceptButton = btnCreate;
        }

        private void CreateRegistrationFile()
        {
            // This trimmed text is what gets validated, encrypted and saved.
            string email = (_txtEmail.Text ?? string.Empty).Trim();
            if (!IsValidEmail(email))
            {
                MessageBox.Show(
                    this,
                    "Zadejte prosím platný e-mail.",
                    "Neplatný e-mail",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                _txtEmail.Focus();
                _txtEmail.SelectAll();
                return;
            }

            // Without a fingerprint loaded at startup there is nothing to register, so the user
            // gets an error and no file is written.
            var fp = AppState.LoadedFingerprint;
            if (fp is null)
            {
                MessageBox.Show(
                    this,
                    "Nepodařilo se načíst hodnoty při startu programu.",
                    "Chyba",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            try
            {
                // The file goes to the program's base directory and replaces any earlier
                // registrace.dat there.
                var outPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registrace.dat");
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string hostname = Dns.GetHostName();
                string regInfo = time + "\r\n" + hostname + "\r\n";
                var json = JsonSerializer.Serialize(fp, DeviceGuard.JsonOpts) + "\r\n";
                // The plaintext is the time, then the host name, then the fingerprint JSON, then
                // two empty lines, then the address, each line ending in CRLF. The whole string
                // goes through AESCrypto.Encrypt, and the returned string is written as UTF-8.
                var encrypted = AESCrypto.Encrypt(regInfo + json + "\r\n\r\n" + email);
                File.WriteAllText(outPath, encrypted, Encoding.UTF8);

                var outDir = Path.GetDirectoryName(outPath) ?? AppDomain.CurrentDomain.BaseDirectory;
                var result = MessageBox.Show(
                    this,
                    "Soubor 'registrace.dat' byl uložen do: " + outDir,
                    "Hotovo",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                // Remember only when user acknowledges the saved file path.
                if (result == DialogResult.OK)
                {
                    TrySaveEmail(email);

                    // The owner is read before Close() and then closed as well, so finishing
                    // registration ends both windows.
                    var ownerForm = Owner;
                    Close();
                    if (ownerForm is not null)
                        ownerForm.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures from the host name lookup, serialization, encryption or writing land
                // here. The dialog stays open and the address is not saved.
                MessageBox.Show(
                    this,
                    "Nepodařilo se vytvořit soubor registrace.dat.\r\n\r\n" + ex.Message,
                    "Chyba",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private static bool IsValidEmail(string email)
        {
            // Basic, practical validation for GUI feedback:
            // - non-empty
            // - contains single "@"
            // - domain has at least one "." after "@"
            // - no spaces
            if (string.IsNullOrWhiteSpace(email)) return false;
            var at = email.IndexOf('@');
            if (at < 2) return false; // local part at least 2 chars
            // A second @ anywhere makes LastIndexOf differ from IndexOf.
            if (email.LastIndexOf('@') != at) return false;
            // Using the last dot makes the final label the top-level part. A dot that appears only
            // before the @ fails the next check.
            var lastDot = email.LastIndexOf('.');
            if (lastDot < 0) return false;
            if (lastDot <= at + 2) return false;
            var local = email[..at];
            var domain = email[(at + 1)..lastDot];
            var tld = email[(lastDot + 1)..];
            if (local.Length < 2 || domain.Length < 2 || tld.Length < 2) return false;
            if (email.Contains(' ')) return false;
            return true;
        }
    }
}
