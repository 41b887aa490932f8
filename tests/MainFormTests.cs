using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using HS125;
using Xunit;

namespace HS125.Tests
{
    public class MainFormTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        // Hlavní okno: ColoredGroupBox "Jednotky" s mřížkou uvnitř
        private static VotingGridSurface GridOf(MainForm form) =>
            (VotingGridSurface)form.Controls.OfType<ColoredGroupBox>().Single().Controls[0];

        private static void Mouse(VotingGridSurface grid, string handler, MouseButtons button, Point p) =>
            typeof(VotingGridSurface).GetMethod(handler, Hidden)!
                .Invoke(grid, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, 0) });

        // Střed karty jednotky podle rozložení mřížky (10 sloupců)
        private static Point CardCenter(VotingGridSurface grid, int id)
        {
            int i = id - 1;
            return new Point(grid.StartX + (i % grid.Cols) * (grid.CardW + grid.Gap) + grid.CardW / 2,
                             grid.StartY + (i / grid.Cols) * (grid.CardH + grid.Gap) + grid.CardH / 2);
        }

        private static ContextMenuStrip MenuOf(VotingGridSurface grid) =>
            (ContextMenuStrip)typeof(VotingGridSurface).GetField("menu", Hidden)!.GetValue(grid)!;

        private static void VoteByMenu(VotingGridSurface grid, int id, string item)
        {
            Mouse(grid, "OnMouseUp", MouseButtons.Right, CardCenter(grid, id));
            MenuOf(grid).Items.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
        }

        [Fact]
        public void ImportFillsCardsByIdAndReportsBadLines()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "3;Dvořák Petr;61,5", "x;Chybné ID;1", "200;Mimo rozsah;1", "12;Králová Hana" });
            var errors = new List<string>();
            try
            {
                var units = MainForm.LoadUnits(file, 125, errors);

                Assert.Equal(125, units.Count);
                Assert.Equal(Enumerable.Range(1, 125), units.Select(u => u.Id));
                Assert.Equal("Dvořák Petr", units[2].Name);
                Assert.Equal(61.5, units[2].Meters);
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
            AppState.DEMO = true;
            using var form = new MainForm();
            var grid = GridOf(form);
            Assert.Equal("Novák Jan", grid.Units[0].Name);

            // DEMO: jednotka 11 nedostane nabídku ani hlas
            VoteByMenu(grid, 11, "PRO");
            Assert.False(grid.Units[10].HasVote);
            Assert.Equal("0 / 125", grid.ExtraBox1BottomText);

            VoteByMenu(grid, 1, "PRO");
            Assert.Equal(VoteKind.Pro, grid.Units[0].Vote);
            Assert.Equal("1 / 125", grid.ExtraBox1BottomText);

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
            using var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, __) =>
            {
                var results = Application.OpenForms.OfType<ResultsForm>().FirstOrDefault();
                if (results == null) return;
                shown = string.Join("\n", results.Controls.OfType<Label>().Select(l => l.Text));
                results.Close();
            };
            timer.Start();

            var button = (Rectangle)typeof(VotingGridSurface).GetMethod("GetExtraResultsButtonRect", Hidden)!.Invoke(grid, null)!;
            Mouse(grid, "OnMouseUp", MouseButtons.Left, new Point(button.X + button.Width / 2, button.Y + button.Height / 2));

            Assert.NotNull(shown);
            Assert.Contains("PRO: 2\r\n", shown);
            Assert.Contains("PROTI: 1\r\n", shown);
            Assert.Contains("ZDRŽEL: 0\r\n", shown);
            Assert.Contains("Celkem hlasů: 3 / 125", shown);
        }
    }
}
