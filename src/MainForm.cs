/*
 * Builds the main window, a grid of voting-unit cards in a group box, and fills it from a
 * semicolon-separated units file next to the executable. Any lines that fail to load are collected
 * during construction. The warning about them waits for Shown, so it has a visible owner window.
 * After that the grid's events drive the form: each vote change recounts voted cards into the
 * grid's summary text, and the info and results requests open modal dialogs owned by this form.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace HS125
{
    public class MainForm : Form
    {
        private const string UnitsFileName = "jednotky.txt";

        private readonly VotingGridSurface _grid = new VotingGridSurface { Dock = DockStyle.Fill };
        private readonly List<string> _importErrors = new List<string>();

        // DEMO: jen jednotky 1–10 (viz VotingGridSurface.MaybeShowDemoHint)
        internal static bool IsDemoAllowedUnitId(int id) => !AppState.DEMO || (id >= 1 && id <= 10);

        public MainForm()
        {
            Text = "HS125";
            StartPosition = FormStartPosition.CenterScreen;
            // Všech 125 karet i ovládací prvky vpravo od karty 125 bez posuvníků
            ClientSize = new Size(1290, 770);

            var box = new ColoredGroupBox { Text = "Jednotky", Dock = DockStyle.Fill };
            box.Controls.Add(_grid);
            Controls.Add(box);

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UnitsFileName);
            // _grid.TotalUnits sets how many cards exist, so a line whose ID is above it is
            // reported instead of being placed.
            _grid.SetUnits(LoadUnits(path, _grid.TotalUnits, _importErrors));

            _grid.VoteChanged += (_, __) =>
            {
                // Counts voted units against all cards, e.g. 3 of 125 gives "3 / 125"; Invalidate
                // makes the grid repaint so the new text appears.
                _grid.ExtraBox1BottomText = _grid.Units.Count(u => u.HasVote) + " / " + _grid.Units.Count;
                _grid.Invalidate();
            };
            _grid.InfoWindowRequested += (_, __) =>
            {
                using var dlg = new InfoDialog();
                dlg.ShowDialog(this);
            };
            _grid.ResultsWindowRequested += (_, __) =>
            {
                using var dlg = new ResultsForm(_grid.Units);
                dlg.ShowDialog(this);
            };

            Shown += (_, __) =>
            {
                if (_importErrors.Count > 0)
                    MessageBox.Show(this,
                        "Některé řádky souboru " + UnitsFileName + " nelze načíst:\r\n\r\n" + string.Join("\r\n", _importErrors),
                        "HS125", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            };
        }

        /// <summary>
        /// Karty 1..total z řádků "ID;Jméno;Metry". Karta bez řádku zůstane prázdná (Metry NaN,
        /// nelze hlasovat); chybné řádky se přidají do errors jako "Řádek N: chyba".
        /// </summary>
        internal static List<VotingUnit> LoadUnits(string path, int total, List<string> errors)
        {
            // One slot per ID: ID n goes to index n-1, and a later line with the same ID
            // overwrites an earlier one without any report.
            var cards = new VotingUnit?[total];
            if (File.Exists(path))
            {
                var lines = File.ReadAllLines(path, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Line numbers are 1-based; ID 0 is already refused by TryParseDataLine, so
                    // only the upper bound is checked here.
                    if (!VotingUnit.TryParseDataLine(lines[i], out var unit, out var error))
                        errors.Add("Řádek " + (i + 1) + ": " + error);
                    else if (unit.Id > total)
                        errors.Add("Řádek " + (i + 1) + ": ID mimo rozsah 1–" + total + ".");
                    else
                        cards[unit.Id - 1] = unit;
                }
            }
            // Fills every gap with an empty card (no name, NaN meters), so the list always has
            // total entries with Id = index + 1; a missing file gives all empty cards and no
            // errors.
            return cards.Select((u, i) => u ?? new VotingUnit(i + 1, "", double.NaN)).ToList();
        }
    }
}
