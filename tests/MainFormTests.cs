/*
 * Drives the main window in-process. Each test builds a MainForm, takes its grid and feeds mouse
 * events to the grid's non-public handlers by reflection, aimed at card centres computed from the
 * grid's layout properties. Votes go through the context menu read from the grid's private menu
 * field. A modal dialog blocks the call that opens it, so Drive uses a WinForms timer that ticks
 * inside the modal loop: it finds each expected window, logs its title and acts on it, and closes
 * any window no step takes. LoadUnits is tested directly on a temporary file.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using HS125;
using Xunit;

namespace HS125.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// The mouse handlers, the rectangle methods and the menu field are all non-public instance
        /// members, hence these flags.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        // Hlavní okno: ColoredGroupBox "Jednotky" s mřížkou uvnitř
        private static VotingGridSurface GridOf(MainForm form) =>
            (VotingGridSurface)form.Controls.OfType<ColoredGroupBox>().Single().Controls[0];

        /// <summary>
        /// Calls the named override directly with a single-click MouseEventArgs, so no real input
        /// or visible window is needed.
        /// </summary>
        private static void Mouse(VotingGridSurface grid, string handler, MouseButtons button, Point p) =>
            typeof(VotingGridSurface).GetMethod(handler, Hidden)!
                .Invoke(grid, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, 0) });

        // Střed karty jednotky podle rozložení mřížky (10 sloupců)
        private static Point CardCenter(VotingGridSurface grid, int id)
        {
            // Worked example with 10 columns: ID 23 is index 22, which is column 2 and row 2, so
            // its centre is StartX + 2·(CardW+Gap) + CardW/2, and the same pattern applies in Y.
            int i = id - 1;
            return new Point(grid.StartX + (i % grid.Cols) * (grid.CardW + grid.Gap) + grid.CardW / 2,
                             grid.StartY + (i / grid.Cols) * (grid.CardH + grid.Gap) + grid.CardH / 2);
        }

        private static ContextMenuStrip MenuOf(VotingGridSurface grid) =>
            (ContextMenuStrip)typeof(VotingGridSurface).GetField("menu", Hidden)!.GetValue(grid)!;

        private static void VoteByMenu(VotingGridSurface grid, int id, string item)
        {
            // A right-button release over the card prepares the menu for that unit. The item is
            // then clicked by its text, and Single throws if that text is absent or repeated.
            Mouse(grid, "OnMouseUp", MouseButtons.Right, CardCenter(grid, id));
            MenuOf(grid).Items.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
        }

        // Levý klik doprostřed ovládacího prvku vpravo od karty 125 (rect z mřížky, např. "GetExtraInfoButtonRect")
        private static void ClickExtra(VotingGridSurface grid, string rectMethod)
        {
            // Clicking the centre of the grid's own rectangle keeps the test independent of where
            // the control is actually drawn.
            var r = (Rectangle)typeof(VotingGridSurface).GetMethod(rectMethod, Hidden)!.Invoke(grid, null)!;
            Mouse(grid, "OnMouseUp", MouseButtons.Left, new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
        }

        /// <summary>
        /// Lists each child before its own descendants, so buttons and text boxes nested in panels
        /// and group boxes are found.
        /// </summary>
        internal static IEnumerable<Control> Descendants(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => Descendants(x).Prepend(x));

        /// <summary>
        /// Does nothing when no button has that text, so a wrong label leaves a Drive step idle
        /// until the timeout closes the window.
        /// </summary>
        private static void ClickButton(Control c, string text) =>
            Descendants(c).OfType<Button>().FirstOrDefault(b => b.Text == text)?.PerformClick();

        // Krok pro Drive: okno typu T
        private static (Func<Form, bool> takes, Action<Form> act) On<T>(Action<T> act) where T : Form => (f => f is T, f => act((T)f));

        // Krok pro Drive: MessageBox (pod Mono formulář "MessageBoxForm") s tlačítkem button, které se stiskne
        private static (Func<Form, bool> takes, Action<Form> act) Answer(string button) =>
            (f => f.GetType().Name == "MessageBoxForm" && Descendants(f).OfType<Button>().Any(b => b.Text == button), f => ClickButton(f, button));

        /// <summary>
        /// Obslouží modální okna po krocích z časovače: krok čeká na viditelné okno, které vezme,
        /// zapíše jeho titulek do log a pak s ním naloží. Okno, které 2 s žádný krok nevezme, se
        /// zavře a zapíše jako "neobslouženo: titulek", aby test nevisel.
        /// </summary>
        private static System.Windows.Forms.Timer Drive(List<string> log, params (Func<Form, bool> takes, Action<Form> act)[] steps)
        {
            // next is the index of the step still waiting for its window; idle counts ticks in
            // which nothing was taken.
            int next = 0, idle = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, __) =>
            {
                var open = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
                // Takes the last visible match in OpenForms order. After the final step, nothing
                // more is taken and only the idle path remains.
                var f = next < steps.Length ? open.LastOrDefault(steps[next].takes) : null;
                if (f != null)
                {
                    var act = steps[next++].act;
                    // Resetting here gives each step a fresh 20-tick wait.
                    idle = 0;
                    log.Add(f.Text);
                    // Mimo Tick, aby časovač tikal i v modální smyčce, kterou krok otevře
                    f.BeginInvoke(new Action(() => act(f)));
                }
                else if (++idle >= 20)
                {
                    // After 20 idle ticks of 100 ms, every visible form is logged and closed,
                    // which ends any modal loop. idle is not reset, so each later tick closes
                    // whatever is still open.
                    foreach (var o in open) { log.Add("neobslouženo: " + o.Text); o.Close(); }
                }
            };
            // The caller disposes the timer with using once the modal call returns, which stops
            // further ticks.
            timer.Start();
            return timer;
        }

        [Fact]
        public void ImportFillsCardsByIdAndReportsBadLines()
        {
            string file = Path.GetTempFileName();
            // One good line, one with a non-numeric ID, one with ID 200 and one with only two
            // fields. The good line lands at index 2, and every other card stays empty.
            File.WriteAllLines(file, new[] { "3;Dvořák Petr;61,5", "x;Chybné ID;1", "200;Mimo rozsah;1", "12;Králová Hana" });
            var errors = new List<string>();
            try
            {
                var units = MainForm.LoadUnits(file, 125, errors);

                Assert.Equal(125, units.Count);
                Assert.Equal(Enumerable.Range(1, 125), units.Select(u => u.Id));
                Assert.Equal("Dvořák Petr", units[2].Name);
                Assert.Equal(61.5, units[2].Meters);
                // ID 12's line failed to parse, so card 12 is still present as an empty card with
                // NaN meters.
                Assert.True(double.IsNaN(units[11].Meters));
                Assert.Equal(new[]
                {
                    "Řádek 2: Neplatné ID.",
                    "Řádek 3: ID mimo rozsah 1–125.",
                    "Řádek 4: Špatný formát. Očekávám: ID;Jméno;Metry",
                }, errors);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GridVotesAndSelectsOnlyDemoUnits()
        {
            // AppState is static, so DEMO is set explicitly here to pin the 1–10 limit whatever
            // earlier tests left.
            AppState.DEMO = true;
            using var form = new MainForm();
            var grid = GridOf(form);
            // Relies on the units file copied beside the test binaries, in which card 1 has a
            // name.
            Assert.Equal("Novák Jan", grid.Units[0].Name);

            // DEMO: jednotka 11 nedostane nabídku ani hlas
            VoteByMenu(grid, 11, "PRO");
            Assert.False(grid.Units[10].HasVote);
            Assert.Equal("0 / 125", grid.ExtraBox1BottomText);

            VoteByMenu(grid, 1, "PRO");
            Assert.Equal(VoteKind.Pro, grid.Units[0].Vote);
            Assert.Equal("1 / 125", grid.ExtraBox1BottomText);

            // The double-click selects card 2, which lies inside the DEMO range.
            Mouse(grid, "OnMouseDoubleClick", MouseButtons.Left, CardCenter(grid, 2));
            Assert.True(grid.Units[1].Selected);
        }

        [Fact]
        public void ResultsWindowCountsVotesOfUnits()
        {
            AppState.DEMO = true;
            using var form = new MainForm();
            var grid = GridOf(form);
            VoteByMenu(grid, 1, "PRO");
            VoteByMenu(grid, 2, "PRO");
            VoteByMenu(grid, 3, "PROTI");

            // Okno výsledků se otevře modálně: přečte se a zavře z časovače
            string? shown = null;
            var log = new List<string>();
            // The results dialog is modal, so it is read and closed from the timer while
            // ClickExtra is still inside ShowDialog; shown stays null only if the window never
            // opened.
            using (Drive(log, On<ResultsForm>(r => { shown = string.Join("\n", r.Controls.OfType<Label>().Select(l => l.Text)); r.Close(); })))
                ClickExtra(grid, "GetExtraResultsButtonRect");

            Assert.NotNull(shown);
            // Units 1 and 2 voted PRO and unit 3 PROTI, so the tally is 2, 1 and 0, with 3 of 125
            // voted.
            Assert.Contains("PRO: 2\r\n", shown);
            Assert.Contains("PROTI: 1\r\n", shown);
            Assert.Contains("ZDRŽEL: 0\r\n", shown);
            Assert.Contains("Celkem hlasů: 3 / 125", shown);
        }

        [Fact]
        public void SecretBallotTurnsOnAfterConfirmAndOffOnlyWithoutVotes()
        {
            AppState.DEMO = true;
            using var form = new MainForm();
            var grid = GridOf(form);
            VoteByMenu(grid, 1, "PRO");

            var log = new List<string>();
            // Yes answers the confirmation for turning secret ballot on, and OK answers the
            // refusal shown while a vote exists. The final switch-off opens no dialog, as the two
            // logged titles confirm.
            using (Drive(log, Answer("Yes"), Answer("OK")))
            {
                ClickExtra(grid, "GetExtraUtajeniBoxRect");
                Assert.True(grid.Utajene);

                // Vypnutí se při odhlasovaném hlasu odmítne
                ClickExtra(grid, "GetExtraUtajeniBoxRect");
                Assert.True(grid.Utajene);

                // Clearing the only vote is what allows secret ballot to turn off.
                VoteByMenu(grid, 1, "Zrušit hlas");
                ClickExtra(grid, "GetExtraUtajeniBoxRect");
                Assert.False(grid.Utajene);
            }
            Assert.Equal(new[] { "HS125", "HS125" }, log);
        }

        [Fact]
        public void InfoRegistrationWritesRegistraceDatForValidEmailOnly()
        {
            string regPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registrace.dat");
            string emlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HS125", "reg_eml.dat");
            // The e-mail file under CommonApplicationData is overwritten by the test, so its old
            // content is kept for restoring in finally.
            string? savedEml = File.Exists(emlPath) ? File.ReadAllText(emlPath) : null;
            const string email = "jan.novak@example.cz";

            void Create(RegistrationForm r, string address)
            {
                // Single also asserts that the registration form has exactly one text box.
                Descendants(r).OfType<TextBox>().Single().Text = address;
                ClickButton(r, "Vytvořit registraci (pro získání aktivačního souboru)");
            }

            LicenceTests.WithWmi(() =>
            {
                try
                {
                    File.Delete(regPath);
                    DeviceGuard.EvaluateAtStartup();
                    using var form = new MainForm();
                    bool writtenForInvalid = true;
                    var log = new List<string>();
                    // Steps follow the dialogs in order: info opens registration, the invalid
                    // address gets OK on its error box, then registration again records whether a
                    // file appeared before the valid address is entered and its completion box
                    // gets OK.
                    using (Drive(log,
                        On<InfoDialog>(d => ClickButton(d, "Registrace")),
                        On<RegistrationForm>(r => Create(r, "x@y")),
                        Answer("OK"),
                        On<RegistrationForm>(r => { writtenForInvalid = File.Exists(regPath); Create(r, email); }),
                        Answer("OK")))
                        ClickExtra(GridOf(form), "GetExtraInfoButtonRect");

                    // Po "Hotovo" se zavře registrace i info; nic nezůstane otevřené
                    Assert.Equal(new[] { "HS125", "Registrace", "Neplatný e-mail", "Registrace", "Hotovo" }, log);
                    // The invalid address must not have produced registrace.dat.
                    Assert.False(writtenForInvalid);

                    // The file holds AES text that decrypts to the hardware values as JSON,
                    // followed by blank lines and the e-mail address.
                    string plain = AESCrypto.Decrypt(File.ReadAllText(regPath));
                    foreach (var value in new[] { "\"CspUuid\": \"UUID-1\"", "\"CspIdentifyingNumber\": \"IDN-2\"",
                        "\"BaseBoardSerial\": \"BB-3\"", "\"BiosSerial\": \"BIOS-4\"", "\"CpuProcessorId\": \"CPU-5\"" })
                        Assert.Contains(value, plain);
                    Assert.EndsWith("}\r\n\r\n\r\n" + email, plain);
                    Assert.Equal(email, File.ReadAllText(emlPath));
                }
                finally
                {
                    File.Delete(regPath);
                    // Deletes the file only if none existed before, otherwise writes back the
                    // saved content.
                    if (savedEml == null) File.Delete(emlPath);
                    else File.WriteAllText(emlPath, savedEml);
                }
            });
        }
    }
}
