/*
 * Draws a scrollable grid of voting-unit cards and turns mouse input into vote, selection and
 * setting events for a host form. Card positions come from GetCardRect, which both painting and
 * HitTest use, so what is drawn and what is clicked line up. When there are at least 125 units,
 * two information cards, a secrecy checkbox, a results button and an info button are placed to the
 * right of card index 124, all in virtual (unscrolled) coordinates. Mouse handlers convert window
 * points with ToVirtualPoint before testing, keep hover state in fields and repaint only when it
 * changes. UpdateScrollArea must run after units or layout properties change so that
 * AutoScrollMinSize covers what is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace HS125
{
    /// <summary>
    /// Derives from ScrollableControl so that AutoScrollPosition gives the scroll offset used by
    /// painting and hit-testing alike. The layout properties are plain auto-properties, so changing
    /// one does not resize the scroll area or repaint until RecalculateLayout is called.
    /// </summary>
    public class VotingGridSurface : ScrollableControl
    {
        /// <summary>
        /// Once set, the demo-range message box is not shown again for this control instance;
        /// nothing resets it.
        /// </summary>
        private bool _demoHintShown = false;
        private readonly ContextMenuStrip menu;

        /// <summary>
        /// Called when a double-click or a menu vote targets a unit outside the allowed range. The
        /// flag is set before the modal box opens, so the box cannot show twice.
        /// </summary>
        private void MaybeShowDemoHint()
        {
            if (_demoHintShown) return;
            _demoHintShown = true;
            MessageBox.Show("Demo verze umožňuje pracovat pouze s jednotkami 1–10.", "Demo verze", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// When true, OnPaint hides the vote text on cards but keeps the background tint. A click
        /// on the checkbox in OnMouseUp raises UtajeneChanged; setting the property directly raises
        /// no event and does not repaint.
        /// </summary>
        public bool Utajene { get; set; } = false;
        public event EventHandler UtajeneChanged;
        public event EventHandler VoteChanged;
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raised with the unit Id, not the list index, and the new vote, before VoteChanged, and
        /// only when SetVoteManual returns true.
        /// </summary>
        public event Action<int, VoteKind> VoteApplied;
        /// <summary>
        /// Raised on double-click with the already toggled value, before SelectionChanged.
        /// </summary>
        public event Action<int, bool> SelectionApplied; // jednotka + stav výběru
        /// <summary>
        /// Raised by the results button; the control itself opens no window.
        /// </summary>
        public event EventHandler ResultsWindowRequested;
        /// <summary>
        /// If this event has no subscriber, OnMouseUp shows a built-in information box instead.
        /// </summary>
        public event EventHandler InfoWindowRequested;

        /// <summary>
        /// Units whose Meters is NaN get no vote menu, and ApplyMenuVote refuses them as well; a
        /// null unit counts as disabled.
        /// </summary>
        private bool IsRightClickDisabled(VotingUnit u) => u == null || double.IsNaN(u.Meters);

        /// <summary>
        /// Read only inside ApplyMenuVote, so with false the context menu still opens but choosing
        /// an item changes nothing.
        /// </summary>
        public bool AllowVoting { get; set; } = true;
        public int TotalUnits { get; set; } = 125;
        public int Cols { get; set; } = 10;

        /// <summary>
        /// Card i sits at StartX + col*(CardW+Gap), StartY + row*(CardH+Gap). With the defaults,
        /// card index 124 (row 12, col 4) starts at x = 33 + 4*123 = 525 and y = 5 + 12*56 = 677,
        /// so its right edge is 645.
        /// </summary>
        public int CardW { get; set; } = 120;
        public int CardH { get; set; } = 53;
        public int Gap { get; set; } = 3;
        public int StartX { get; set; } = 33;
        public int StartY { get; set; } = 5;

        /// <summary>
        /// The list index is the card's grid position; events and the demo check use the unit's own
        /// Id. SetUnits replaces the whole list, and the extra elements appear only when it holds
        /// at least 125 items.
        /// </summary>
        public List<VotingUnit> Units { get; private set; } = new List<VotingUnit>();

        // ===============================
        // EXTRA: 2 karty vpravo od karty 125
        // ===============================
        public bool ExtraBoxesEnabled { get; set; } = true;
        /// <summary>
        /// Offsets measured from card 125's right edge: with the defaults box 1 spans x 685..803
        /// and box 2 spans x 806..954.
        /// </summary>
        public int ExtraBoxesGapFromCard125 { get; set; } = 40;
        public int ExtraBoxesGapBetween { get; set; } = 3;
        // Karta 1 je trochu širší kvůli velkým hodnotám (např. "0 / 125")
        public int ExtraBoxW { get; set; } = 118;

        // Karta 2 je o něco širší než karta 1
        public int ExtraBox2W { get; set; } = 148;
        /// <summary>
        /// The control only draws these captions and never derives them from Units, so the host
        /// must set them and then repaint.
        /// </summary>
        public string ExtraBox1TopText { get; set; } = "Celkem hlasů";
        public string ExtraBox1BottomText { get; set; } = "0 / 125";
        public string ExtraBox2TopText { get; set; } = "Karta 2";
        public string ExtraBox2BottomText { get; set; } = "—";
        public Color ExtraBox1BackColor { get; set; } = Color.White;
        public Color ExtraBox2BackColor { get; set; } = Color.White;

        // Velikost názvu (horní část) v mm-kartách
        public float ExtraBox1TopFontSize { get; set; } = 8f;
        public float ExtraBox2TopFontSize { get; set; } = 9f;

        // Tučnost názvu (horní část) v mm-kartách
        public bool ExtraBoxTopBold { get; set; } = true;


        public Color ExtraBox2FillColor { get; set; } = Color.White;


        // ===============================
        // EXTRA: Checkbox "Utajení volby" vpravo od mm-karet
        // ===============================
        public bool ExtraUtajeniCheckboxEnabled { get; set; } = true;
        /// <summary>
        /// The checkbox area starts ExtraUtajeniGapAfterBoxes to the right of box 2. With the
        /// defaults that is x = 954 + 17 = 971, and it is centred on card 125 at y = 677 + (53 -
        /// 18) / 2 = 694.
        /// </summary>
        public string ExtraUtajeniCheckboxText { get; set; } = "Utajení volby";
        public int ExtraUtajeniGapAfterBoxes { get; set; } = 17;   // mezera od 2. mm-karty
        public int ExtraUtajeniBoxSize { get; set; } = 18;          // velikost čtverečku
        public int ExtraUtajeniTextGap { get; set; } = 8;           // mezera mezi čtverečkem a textem

        /// <summary>
        /// -1 means no card is hovered; otherwise this is the list index that OnPaint compares to
        /// draw the gold border.
        /// </summary>
        private int hoverIndex = -1;
        /// <summary>
        /// List index of the card whose menu was opened. It is saved on right-click because the
        /// menu item handlers get no mouse position; it is set to -1 when the menu is refused.
        /// </summary>
        private int menuIndex = -1;

        // ===============================
        // EXTRA: Tlačítko "Okno výsledků" vpravo od checkboxu
        // ===============================
        public bool ExtraResultsButtonEnabled { get; set; } = true;
        public string ExtraResultsButtonText { get; set; } = "Okno výsledků";
        /// <summary>
        /// The results button x is the checkbox area's right edge + gap + offset. With the defaults
        /// the area's right edge is 971 + 18 + 8 + 220 = 1217, so x = 1217 + 10 - 140 = 1087 and y
        /// = 677 + (53 - 26) / 2 = 690, which puts the button over the right part of the checkbox
        /// label area.
        /// </summary>
        public int ExtraResultsButtonW { get; set; } = 114;
        public int ExtraResultsButtonH { get; set; } = 26;
        public int ExtraResultsButtonXOffset { get; set; } = -140; // posun doleva
        public int ExtraResultsButtonGapAfterUtajeni { get; set; } = 10;
        public Color ExtraResultsButtonBackColor { get; set; } = Color.White;
        public Color ExtraResultsButtonHoverBackColor { get; set; } = Color.FromArgb(245, 245, 245);

        // ===============================
        // EXTRA: Tlačítko "i" (Info) – grafika (PNG/BMP z disku)
        // ===============================
        public bool ExtraInfoButtonEnabled { get; set; } = true;
        public int ExtraInfoButtonW { get; set; } = 33;
        public int ExtraInfoButtonH { get; set; } = 27;
        public int ExtraInfoButtonGapAfterResults { get; set; } = 6;

        // Název souboru s grafikou pro Info tlačítko (ve složce s .exe)
        public string ExtraInfoButtonImageFile { get; set; } = "mojelogo.bmp";

        /// <summary>
        /// Loaded once in the constructor from the property's initial file name, so assigning
        /// ExtraInfoButtonImageFile later does not reload it. While it is null, the button shows a
        /// text "i". It is released in Dispose.
        /// </summary>
        private Image _infoButtonImage;

        // ===============================
        // TOOLTIP pro Info tlačítko
        // ===============================
        private readonly ToolTip _infoToolTip = new ToolTip();
        /// <summary>
        /// Tracks whether MouseMove showed the tooltip, so Show runs only on entering the info
        /// button and Hide only on leaving, not on every move. The flag stays true after the
        /// tooltip auto-hides, so the tooltip returns only after the cursor leaves and re-enters.
        /// </summary>
        private bool _infoToolTipVisible = false;
        /// <summary>
        /// Hover flags for the two buttons. MouseMove compares them to decide on a repaint, and
        /// OnPaint uses them to choose the Hot button state.
        /// </summary>
        private bool hoverResultsButton = false;
        private bool hoverInfoButton = false;

        /// <summary>
        /// Sets the paint styles, loads the info image, builds the shared vote menu, attaches the
        /// hover handlers and computes the first scroll area; Units is still empty at this point.
        /// </summary>
        public VotingGridSurface()
        {
            DoubleBuffered = true;
            // UserPaint together with AllPaintingInWmPaint and OptimizedDoubleBuffer means the
            // whole surface is drawn in OnPaint into an off-screen buffer. ResizeRedraw repaints
            // on every size change.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;

            // ShowAlways lets the tooltip appear even when the parent form is not active.
            _infoToolTip.ShowAlways = true;
            _infoToolTip.InitialDelay = 250;
            _infoToolTip.ReshowDelay = 50;
            _infoToolTip.AutoPopDelay = 4000;

// Načtení tlačítka INFO (podporuje samostatný soubor i vložený EmbeddedResource)
try
{
    // First tries a file next to the executable. Any exception while loading is swallowed by the
    // outer catch and leaves the image null.
    string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ExtraInfoButtonImageFile);
    if (File.Exists(p))
        _infoButtonImage = Image.FromFile(p);

    if (_infoButtonImage == null)
    {
        try
        {
            // Fallback to an embedded resource. Manifest names are namespace-qualified, so
            // matching the suffix "." + file name finds the resource whatever its prefix; the
            // second condition also accepts a name ending in the bare file name.
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            string fileName = Path.GetFileName(ExtraInfoButtonImageFile);
            string resName = asm.GetManifestResourceNames().FirstOrDefault(n =>
                n.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase) ||
                n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(resName))
            {
                using (var st = asm.GetManifestResourceStream(resName))
                {
                    // GDI+ needs the source stream alive for the lifetime of an image made by
                    // FromStream. Because the using block closes the stream, the image is copied
                    // into a new Bitmap first.
                    if (st != null)
                        using (var img = Image.FromStream(st))
                            _infoButtonImage = new Bitmap(img);
                }
            }
        }
        catch { /* ignore */ }
    }
}
catch { /* ignore */ }


            // Focusing on MouseEnter lets keyboard and mouse-wheel input reach the surface without
            // a click first.
            AutoScroll = true;
            TabStop = true;
            // Focus při najetí myši
            MouseEnter += (s, e) => Focus();


            // One shared menu: each item maps to a VoteKind, and ApplyMenuVote uses menuIndex to
            // find the unit.
            menu = new ContextMenuStrip();
            var itPro = new ToolStripMenuItem("PRO");
            var itProti = new ToolStripMenuItem("PROTI");
            var itZdrz = new ToolStripMenuItem("ZDRŽEL");
            var itNone = new ToolStripMenuItem("Zrušit hlas");

            itPro.Click += (s, e) => ApplyMenuVote(VoteKind.Pro);
            itProti.Click += (s, e) => ApplyMenuVote(VoteKind.Proti);
            itZdrz.Click += (s, e) => ApplyMenuVote(VoteKind.Zdrzel);
            itNone.Click += (s, e) => ApplyMenuVote(VoteKind.None);

            menu.Items.Add(itPro);
            menu.Items.Add(itProti);
            menu.Items.Add(itZdrz);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(itNone);

            // Computes new hover states for the cards and both buttons, then invalidates only if
            // one of them differs from the stored state, so moving inside a single card causes no
            // repaint.
            MouseMove += (s, e) =>
            {
                int newIndex = HitTest(e.Location);

                // Hit-test pro tlačítko "Okno výsledků" (v virtuálních souřadnicích)
                bool newHoverRes = false;
                bool newHoverInfo = false;

                if (ExtraResultsButtonEnabled)
                {
                    // Button rectangles are kept in virtual coordinates, so the cursor is first
                    // shifted by the scroll offset.
                    var vpos = ToVirtualPoint(e.Location);
                    var rrect = GetExtraResultsButtonRect();
                    newHoverRes = (rrect != Rectangle.Empty && rrect.Contains(vpos));
                }

                // Hit-test pro tlačítko "i" (Info) + tooltip
                if (ExtraInfoButtonEnabled)
                {
                    var vpos = ToVirtualPoint(e.Location);
                    var irect = GetExtraInfoButtonRect();
                    newHoverInfo = (irect != Rectangle.Empty && irect.Contains(vpos));

                    if (newHoverInfo && !_infoToolTipVisible)
                    {
                        // Placed in client coordinates, offset below and to the right of the
                        // cursor, and hidden automatically after 3.5 s.
                        _infoToolTip.Show("Info + Registrace", this, e.Location.X + 14, e.Location.Y + 18, 3500);
                        _infoToolTipVisible = true;
                    }
                    else if (!newHoverInfo && _infoToolTipVisible)
                    {
                        _infoToolTip.Hide(this);
                        _infoToolTipVisible = false;
                    }
                }

                bool dirty = false;

                if (newIndex != hoverIndex)
                {
                    hoverIndex = newIndex;
                    dirty = true;
                }
                if (newHoverRes != hoverResultsButton)
                {
                    hoverResultsButton = newHoverRes;
                    dirty = true;
                }
                if (newHoverInfo != hoverInfoButton)
                {
                    hoverInfoButton = newHoverInfo;
                    dirty = true;
                }

                if (dirty)
                    Invalidate();
            };
            // Clears every hover state and the tooltip. The check avoids a repaint when nothing
            // was hovered.
            MouseLeave += (s, e) =>
            {
                if (hoverIndex != -1 || hoverResultsButton || hoverInfoButton)
                {
                    hoverIndex = -1;
                    hoverResultsButton = false;
                    hoverInfoButton = false;

                    if (_infoToolTipVisible)
                    {
                        _infoToolTip.Hide(this);
                        _infoToolTipVisible = false;
                    }

                    Invalidate();
                }
            };

            UpdateScrollArea();
        }

        /// <summary>
        /// Null becomes an empty list, so other methods can index Units without null checks. The
        /// list is kept by reference: edits to its items show at the next repaint, but adding or
        /// removing items needs RecalculateLayout.
        /// </summary>
        public void SetUnits(List<VotingUnit> units)
        {
            Units = units ?? new List<VotingUnit>();
            UpdateScrollArea();
            Invalidate();
        }

        /// <summary>
        /// For use after changing layout properties such as Cols, CardW or the Extra settings,
        /// which recalculate nothing on their own.
        /// </summary>
        public void RecalculateLayout()
        {
            UpdateScrollArea();
            Invalidate();
        }

        /// <summary>
        /// Only recomputes AutoScrollMinSize; the ResizeRedraw style already causes the repaint.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateScrollArea();
        }

        /// <summary>
        /// Acts on button release and tests targets in a fixed order: checkbox, results button,
        /// info button, then right-click on cards. Each handled target returns, so one click is
        /// handled at most once. A left click on a card does nothing here; selection uses
        /// double-click.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Checkbox "Utajení volby" – vpravo od 2. mm-karty
            // (testujeme v virtuálních souřadnicích, aby to fungovalo i po scrollu)
            if (e.Button == MouseButtons.Left && ExtraUtajeniCheckboxEnabled)
            {
                var vpos = ToVirtualPoint(e.Location);
                // Only the square is clickable, although GetExtraUtajeniHitRect also spans the
                // label.
                var hit = GetExtraUtajeniBoxRect();              // klikací plocha (čtverec)


                if (hit != Rectangle.Empty && hit.Contains(vpos))
                {
                    bool hasAnyVote = (Units != null && Units.Exists(u => u.HasVote));

                    // Potvrzení zapnutí
                    if (!Utajene)
                    {
                        // Switching on needs confirmation, with No as the default button.
                        // Switching off needs no confirmation but is refused below while any unit
                        // has a vote, so the state toggles only on a confirmed switch-on or a
                        // switch-off with no votes.
                        var q = MessageBox.Show(
                            "Opravdu chcete zapnout Utajení volby?\n\n" +
                            "Po zapnutí se skryje text hlasu na kartách (PRO/PROTI/ZDRŽEL).\n" +
                            "Součty a podbarvení zůstanou viditelné.\n\n" +
                            "Pozn.: Vypnutí je možné pouze po vynulování odhlasovaných hlasů.",
                            "HS125", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                        if (q != DialogResult.Yes)
                            return;
                    }

                    
                    // Vypnutí se zakazuje, pokud existují hlasy

                    if (Utajene && hasAnyVote)
                    {
                        MessageBox.Show(
                            "Utajení volby nelze vypnout, dokud existují odhlasované hlasy.\n" +
                            "Nejprve vynulujte hlasování.",
                            "HS125", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    // Raises UtajeneChanged for the host before repainting.
                    Utajene = !Utajene;
                    UtajeneChanged?.Invoke(this, EventArgs.Empty);
                    Invalidate();
                    return;
                }
            }


            // Tlačítko "Okno výsledků" – vpravo od checkboxu (testujeme v virtuálních souřadnicích)

            if (e.Button == MouseButtons.Left && ExtraResultsButtonEnabled)
            {
                var vpos = ToVirtualPoint(e.Location);
                var rrect = GetExtraResultsButtonRect();
                if (rrect != Rectangle.Empty && rrect.Contains(vpos))
                {
                    ResultsWindowRequested?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }

            // Tlačítko "i" (Info)
            if (e.Button == MouseButtons.Left && ExtraInfoButtonEnabled)
            {
                var vpos = ToVirtualPoint(e.Location);
                var irect = GetExtraInfoButtonRect();
                if (irect != Rectangle.Empty && irect.Contains(vpos))
                {
                    // Without a subscriber, a built-in information box is shown so the button
                    // still responds.
                    if (InfoWindowRequested != null)
                        InfoWindowRequested(this, EventArgs.Empty);
                    else
                        MessageBox.Show(
                            "Hlasovací systém HS125\nVerze: 2.0\n\nMaximální počet jednotek: 125\nRežim hlasování: PRO / PROTI / ZDRŽEL SE\n\nTento program slouží k centrálnímu řízení hlasování\na sběru výsledků z hlasovacích jednotek.\n\nKontakt: kontakt@hlasovani.example\n\n© Všechna práva vyhrazena 2025 ©",
                            "HS125", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            // Levý klik u karet už neřeší výběr ani hlasování – jen pravý klik řeší context menu
            if (e.Button == MouseButtons.Right)
            {
                // The list index comes from HitTest, so gaps between cards open nothing. Units
                // outside the demo range are ignored silently here, unlike on double-click.
                int idx = HitTest(e.Location);
                if (idx >= 0 && idx < Units.Count)
                {
                    var u = Units[idx];
                    if (!MainForm.IsDemoAllowedUnitId(u.Id)) return; // demo: pravý klik ignorovat mimo povolený rozsah

                    if (IsRightClickDisabled(u))
                    {
                        // Clears any index left from an earlier menu while refusing to show this
                        // one.
                        menuIndex = -1;
                        return;
                    }

                    menuIndex = idx;
                    // menu.Show takes client coordinates, so the raw mouse location is passed, not
                    // the virtual one.
                    menu.Show(this, e.Location);
                }
                return;
            }
        }

        /// <summary>
        /// A left double-click toggles selection on the hit card. The first click of the pair also
        /// reaches OnMouseUp, but that method does nothing for left clicks on cards.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button != MouseButtons.Left) return;

            int idx = HitTest(e.Location);
            if (idx < 0 || idx >= Units.Count) return;

            var u = Units[idx];
            if (!MainForm.IsDemoAllowedUnitId(u.Id)) { MaybeShowDemoHint(); return; } // demo: ignorovat mimo povolený rozsah

             // Toggled in place on the shared unit object; SelectionApplied gets the Id and the
             // new state, then SelectionChanged follows.
             u.Selected = !u.Selected;
            SelectionApplied?.Invoke(u.Id, u.Selected);
            SelectionChanged?.Invoke(this, EventArgs.Empty);

            Invalidate();
        }

        /// <summary>
        /// Repeats the checks from right-click because state can change while the menu is open.
        /// Events fire and the surface repaints only when SetVoteManual returns true.
        /// </summary>
        private void ApplyMenuVote(VoteKind vote)
        {
            if (!AllowVoting) return;

            if (menuIndex < 0 || menuIndex >= Units.Count) return;
            var u = Units[menuIndex];
            if (!MainForm.IsDemoAllowedUnitId(u.Id)) { MaybeShowDemoHint(); return; } // demo: ignorovat mimo povolený rozsah

        if (IsRightClickDisabled(u)) return;

            if (u.SetVoteManual(vote))
            {
                VoteApplied?.Invoke(u.Id, vote);
                VoteChanged?.Invoke(this, EventArgs.Empty);
                Invalidate();
            }
        }

        

        /// <summary>
        /// Linear scan of every card, returning the first list index whose rectangle holds the
        /// point, or -1 for gaps and empty space. Cards never overlap, so at most one can match.
        /// </summary>
        private int HitTest(Point pScreen)
        {
            // Převod z okna do "virtuálních" souřadnic (po scrollu)
            var p = ToVirtualPoint(pScreen);

            for (int i = 0; i < Units.Count; i++)
            {
                var r = GetCardRect(i);
                if (r.Contains(p)) return i;
            }
            return -1;
        }

        /// <summary>
        /// AutoScrollPosition is negative when scrolled, so subtracting it adds the scroll
        /// distance. For example, scrolled 100 px down gives Y = -100, so a click at client y 50
        /// maps to virtual y 150.
        /// </summary>
        private Point ToVirtualPoint(Point pScreen)
        {
            var sp = AutoScrollPosition; // záporné hodnoty při posouvání
            return new Point(pScreen.X - sp.X, pScreen.Y - sp.Y);
        }

        /// <summary>
        /// Row-major placement with Cols clamped to at least 1. For example, index 12 with 10
        /// columns is row 1, col 2: x = 33 + 2*123 = 279, y = 5 + 56 = 61.
        /// </summary>
        private Rectangle GetCardRect(int index)
        {
            int cols = Math.Max(1, Cols);
            int row = index / cols;
            int col = index % cols;

            int x = StartX + col * (CardW + Gap);
            int y = StartY + row * (CardH + Gap);
            return new Rectangle(x, y, CardW, CardH);
        }

        
        /// <summary>
        /// Returns Rectangle.Empty when the checkbox is disabled or there are fewer than 125 units,
        /// and callers treat Empty as "not shown". Its width is the box, the gap and a fixed 220
        /// for the label (246 with the defaults). Both buttons are anchored to this rectangle, so
        /// disabling the checkbox also hides the results and info buttons.
        /// </summary>
        private Rectangle GetExtraUtajeniHitRect()
        {
            if (!ExtraUtajeniCheckboxEnabled) return Rectangle.Empty;

            // Jedna oblast – čtverec + text
            // Používá se i pro vykreslení, aby to bylo konzistentní.
            if (Units == null || Units.Count < 125) return Rectangle.Empty;

            var r125 = GetCardRect(124);

            // Checkbox vpravo od mm-karet (mm-karty + 2. mm-karta + malá mezera)
            int hx = r125.Right
                     + ExtraBoxesGapFromCard125
                     + ExtraBoxW
                     + ExtraBoxesGapBetween
                     + ExtraBox2W
                     + ExtraUtajeniGapAfterBoxes;

            int hy = r125.Y + (r125.Height - ExtraUtajeniBoxSize) / 2;

            // Šířka pro text + čtverec
            int w = ExtraUtajeniBoxSize + ExtraUtajeniTextGap + 220;
            int h = ExtraUtajeniBoxSize;

            return new Rectangle(hx, hy, w, h);
        }

        /// <summary>
        /// The square at the top-left of the checkbox area, used for both drawing and clicking so
        /// that the two match.
        /// </summary>
        private Rectangle GetExtraUtajeniBoxRect()
        {
            var hit = GetExtraUtajeniHitRect();
            if (hit == Rectangle.Empty) return Rectangle.Empty;
            return new Rectangle(hit.X, hit.Y, ExtraUtajeniBoxSize, ExtraUtajeniBoxSize);
        }


/// <summary>
/// Places both buttons centred on card 125's row. Defaults: results 1087..1201 at y 690; the info
/// button starts right after it at 1207, but is then aligned to the grid's right edge 33 + 10*123 -
/// 3 = 1260, so its x = 1227.
/// </summary>
private void GetExtraButtonsRects(out Rectangle resultsBtn, out Rectangle infoBtn)
{
    resultsBtn = Rectangle.Empty;
    infoBtn = Rectangle.Empty;

    if (Units == null || Units.Count < 125) return;

    var hit = GetExtraUtajeniHitRect();
    if (hit == Rectangle.Empty) return;

    var r125 = GetCardRect(124);

    // --- Tlačítko "Okno výsledků" ---
    int rbx = hit.Right + ExtraResultsButtonGapAfterUtajeni + ExtraResultsButtonXOffset;
    int rby = r125.Y + (r125.Height - ExtraResultsButtonH) / 2;
    resultsBtn = new Rectangle(rbx, rby, ExtraResultsButtonW, ExtraResultsButtonH);

    // --- Tlačítko "i" (Info) – zarovnané na poslední kartu v posledním řádku ---
    int iby = r125.Y + (r125.Height - ExtraInfoButtonH) / 2;

    // initial (fallback) position right after results button
    int infoX = resultsBtn.Right + ExtraInfoButtonGapAfterResults;

    infoBtn = new Rectangle(infoX, iby, ExtraInfoButtonW, ExtraInfoButtonH);

    // tlačítko info zarovnej na pravý okraj poslední karty v posledním řádku
    int lastRight = StartX + Cols * (CardW + Gap) - Gap;
    infoBtn = new Rectangle(lastRight - infoBtn.Width, infoBtn.Y, infoBtn.Width, infoBtn.Height);

    // safety: ať se dvě tlačítka nepřekrývají
    int minX = resultsBtn.Right + ExtraInfoButtonGapAfterResults;
    // If the info button would start left of the results button's right edge plus the gap, the
    // results button moves left by the shortfall and the info button stays put. With the defaults
    // 1227 ≥ 1207, so nothing moves.
    if (infoBtn.X < minX)
        resultsBtn = new Rectangle(resultsBtn.X - (minX - infoBtn.X), resultsBtn.Y, resultsBtn.Width, resultsBtn.Height);

}

/// <summary>
/// Returns Empty when disabled, otherwise the shared layout computation's result, so drawing, hover
/// and click use the same rectangle.
/// </summary>
private Rectangle GetExtraResultsButtonRect()
{
    if (!ExtraResultsButtonEnabled) return Rectangle.Empty;
    GetExtraButtonsRects(out var resultsBtn, out _);
    return resultsBtn;
}

/// <summary>
/// Same pattern for the info button; it depends on the checkbox area just as the results button
/// does.
/// </summary>
private Rectangle GetExtraInfoButtonRect()
{
    if (!ExtraInfoButtonEnabled) return Rectangle.Empty;
    GetExtraButtonsRects(out _, out var infoBtn);
    return infoBtn;
}

        

        /// <summary>
        /// Width covers all columns; height covers only the rows that are occupied. For 125 units
        /// in 10 columns that is 13 rows: h = 5 + 13*53 + 12*3 + 10 = 740 and w = 33 + 1200 + 27 +
        /// 10 = 1270.
        /// </summary>
        private void UpdateScrollArea()
        {
            // Jen aktuální layout (nenabalíme scrollem prázdné řádky)
            int count = Units != null ? Units.Count : 0;
            int cols = Math.Max(1, Cols);
            int rowsNeeded = (count + cols - 1) / cols;
            // An empty list still reserves one row.
            if (rowsNeeded < 1) rowsNeeded = 1;

            int w = StartX + cols * CardW + (cols - 1) * Gap + 10;
            int h = StartY + rowsNeeded * CardH + (rowsNeeded - 1) * Gap + 10;

            // Minimální šířka obsahu:
            // pokud máme mm-karty + 2. mm-kartu, min-size se dimenzuje podle 2. karty.
            int minW = w;
            // The extra elements widen the area only when ExtraBoxesEnabled. With the defaults box
            // 2 needs 964, the checkbox 1227 and the results button 1211, so the width stays at
            // 1270. The info button's right edge is the grid's right edge, which w already covers.
            if (ExtraBoxesEnabled && Units != null && Units.Count >= 125)
            {
                var r125 = GetCardRect(124);

                // 2. mm-karta + malá rezerva
                int needed2 = r125.Right + ExtraBoxesGapFromCard125 + ExtraBoxW + ExtraBoxesGapBetween + ExtraBox2W + 10;
                if (needed2 > minW) minW = needed2;

                // Checkbox "Utajení volby" vpravo od karet: zvětši minW podle jeho pravé hrany
                if (ExtraUtajeniCheckboxEnabled)
                {
                    int needed3 = r125.Right
                                  + ExtraBoxesGapFromCard125 + ExtraBoxW + ExtraBoxesGapBetween + ExtraBox2W
                                  + ExtraUtajeniGapAfterBoxes + ExtraUtajeniBoxSize + ExtraUtajeniTextGap + 220
                                  + 10;
                    if (needed3 > minW) minW = needed3;
                    if (ExtraResultsButtonEnabled)
                    {
                        var rb = GetExtraResultsButtonRect();
                        if (rb != Rectangle.Empty)
                        {
                            int needed4 = rb.Right + 10;
                            if (needed4 > minW) minW = needed4;
                        }
                    }
                }
            }

            AutoScrollMinSize = new Size(minW, h);
        }

        /// <summary>
        /// Splits the card into top and bottom bands at topRatio of its height, clamped so each
        /// band is at least 1 px. Math.Round uses banker's rounding, so 53 * 0.5 = 26.5 gives 26,
        /// and 53 * 0.33 = 17.49 gives 17. Null texts are drawn as empty, and both are centred.
        /// </summary>
        private void DrawExtraCard(Graphics g, Rectangle rect, string topText, string bottomText, Pen borderPen, Font topFont, Font bottomFont, bool drawDivider = true, Color? fillColor = null, float topRatio = 0.5f)
        {
            using (var bg = new SolidBrush(fillColor ?? Color.White))
                g.FillRectangle(bg, rect);

            g.DrawRectangle(borderPen, rect);

            int topH = (int)Math.Round(rect.Height * topRatio);
            topH = Math.Max(1, Math.Min(rect.Height - 1, topH));
            var topR = new Rectangle(rect.X, rect.Y, rect.Width, topH);
            var bottomR = new Rectangle(rect.X, rect.Y + topH, rect.Width, rect.Height - topH);

            if (drawDivider)
                g.DrawLine(borderPen, rect.X, rect.Y + topH, rect.Right, rect.Y + topH);

            using (var sf = new StringFormat())
            {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                g.DrawString(topText ?? "", topFont, Brushes.Black, topR, sf);
                g.DrawString(bottomText ?? "", bottomFont, Brushes.Black, bottomR, sf);
            }
        }


        /// <summary>
        /// Removes the scroll translation set in OnPaint and offsets the virtual rectangle by
        /// AutoScrollPosition itself, which gives the same client position. The previous transform
        /// is restored in finally so that later drawing keeps the translation.
        /// </summary>
        private void DrawWinFormsButton(Graphics g, Rectangle virtualRect, string text, Font font, PushButtonState state)
        {
            if (virtualRect == Rectangle.Empty) return;

            var old = g.Transform;
            try
            {
                g.ResetTransform();
                var r = virtualRect;
                r.Offset(AutoScrollPosition.X, AutoScrollPosition.Y);
                ButtonRenderer.DrawButton(g, r, text, font, false, state);
            }
            finally
            {
                g.Transform = old;
            }
        }

        /// <summary>
        /// Same transform handling as DrawWinFormsButton, here for TextRenderer text.
        /// </summary>
        private void DrawWinFormsText(Graphics g, string text, Font font, Rectangle virtualRect, Color color, TextFormatFlags flags)
        {
            if (virtualRect == Rectangle.Empty) return;

            var old = g.Transform;
            try
            {
                g.ResetTransform();
                var r = virtualRect;
                r.Offset(AutoScrollPosition.X, AutoScrollPosition.Y);
                TextRenderer.DrawText(g, text, font, r, color, flags);
            }
            finally
            {
                g.Transform = old;
            }
        }

        /// <summary>
        /// The radius is capped at half the shorter side; a card path of 119x52 keeps radius 10,
        /// diameter 20. Consecutive arcs in one figure are joined by straight edges, and
        /// CloseFigure adds the last one.
        /// </summary>
        private static GraphicsPath CreateRoundedRectPath(Rectangle rect, int radius)
        {
            var path = new GraphicsPath();
            if (radius <= 0)
            {
                path.AddRectangle(rect);
                path.CloseFigure();
                return path;
            }

            int d = Math.Min(rect.Width, rect.Height);
            if (radius > d / 2) radius = d / 2;

            int dia = radius * 2;
            path.AddArc(rect.X, rect.Y, dia, dia, 180, 90);
            path.AddArc(rect.Right - dia, rect.Y, dia, dia, 270, 90);
            path.AddArc(rect.Right - dia, rect.Bottom - dia, dia, dia, 0, 90);
            path.AddArc(rect.X, rect.Bottom - dia, dia, dia, 90, 90);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Translates once by the scroll offset and then draws everything in virtual coordinates:
        /// cards, then the extras when ExtraBoxesEnabled and there are at least 125 units. Fonts
        /// and pens are created on each paint and disposed by the using block.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            e.Graphics.Clear(BackColor);

           // Scroll translace bez kumulativního drift-u
          e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);

            using (var fNo = new Font(Font.FontFamily, 9f, FontStyle.Regular))
            using (var fName = new Font(Font.FontFamily, 8f, FontStyle.Regular))
            // Extra okna (2 mm-karty) – volitelné tučné názvy + individuální velikosti
            using (var fExTop1 = new Font(Font.FontFamily, ExtraBox1TopFontSize, ExtraBoxTopBold ? FontStyle.Bold : FontStyle.Regular))
            using (var fExTop2 = new Font(Font.FontFamily, ExtraBox2TopFontSize, ExtraBoxTopBold ? FontStyle.Bold : FontStyle.Regular))
            using (var fVote = new Font(Font.FontFamily, 8.9f, FontStyle.Bold))
            using (var fExUt = new Font(Font.FontFamily, 9f, FontStyle.Bold))
            using (var penHover = new Pen(Color.Gold, 2))
            using (var penSel = new Pen(Color.FromArgb(0, 180, 120), 2))
            using (var penNormal = new Pen(Color.FromArgb(210, 210, 210), 1))
            {
                for (int i = 0; i < Units.Count; i++)
                {
                    var u = Units[i];
                    var r = GetCardRect(i);

                    bool demoBlocked = !MainForm.IsDemoAllowedUnitId(u.Id);

                    // No vote leaves the card white; a vote tints it blue when selected and yellow
                    // otherwise; demo-blocked units are always light grey.
                    Color back = Color.White;
                    if (u.HasVote)
                        back = u.Selected ? Color.FromArgb(204, 242, 255) : Color.FromArgb(255, 255, 220);
                    if (demoBlocked) back = Color.FromArgb(245, 245, 245);

// Shrunk by 1 px so the right and bottom border strokes stay inside the card rectangle.
var pathRect = new Rectangle(r.X, r.Y, Math.Max(1, r.Width - 1), Math.Max(1, r.Height - 1));
                    using (var path = CreateRoundedRectPath(pathRect, 10))
                    {
                        using (var b = new SolidBrush(back))
                            e.Graphics.FillPath(b, path);

                        // jemný default okraj (vždy)
                        e.Graphics.DrawPath(penNormal, path);

                        // Demo-blocked cards get no hover or selection border. Selection is drawn
                        // after hover, so it covers the hover border where both apply.
                        if (!demoBlocked)
                        {
                            if (i == hoverIndex)
                                e.Graphics.DrawPath(penHover, path);

                            if (u.Selected)
                                e.Graphics.DrawPath(penSel, path);
                        }
                    }

                    string line1 = u.Id + ": " + u.Name;
                    // The cs-CZ culture gives a decimal comma and at most two decimals: 12.5
                    // becomes "12,5" and 3 becomes "3".
                    string meters = double.IsNaN(u.Meters) ? "-" : u.Meters.ToString("0.##", CzCulture);
                    string line2 = double.IsNaN(u.Meters) ? "Metry: -" : "Metry: " + meters + " m²";

                    // - Horní řádky navázány na horní okraj karty
                    // - Text hlasování je dole velký
                    int padX = 4;
                    int topPadY = 3;
                    int line1H = 16;
                    int gap = 2;
                    int line2H = 14;

                    var r1 = new Rectangle(r.X + padX, r.Y + topPadY, r.Width - padX * 2, line1H);
                    var r2 = new Rectangle(r.X + padX, r.Y + topPadY + line1H + gap, r.Width - padX * 2, line2H);

                    var fgNo = demoBlocked ? Brushes.Gray : Brushes.Black;

                    using (var sfLeft = new StringFormat())
                    {
                        sfLeft.Alignment = StringAlignment.Near;
                        sfLeft.LineAlignment = StringAlignment.Center;
                        sfLeft.Trimming = StringTrimming.EllipsisWord;
                        sfLeft.FormatFlags = StringFormatFlags.NoWrap;

                        e.Graphics.DrawString(line1, fNo, fgNo, r1, sfLeft);
                    }

                    using (var sfCenter = new StringFormat())
                    {
                        sfCenter.Alignment = StringAlignment.Center;
                        sfCenter.LineAlignment = StringAlignment.Center;
                        sfCenter.Trimming = StringTrimming.EllipsisWord;
                        sfCenter.FormatFlags = StringFormatFlags.NoWrap;

                        e.Graphics.DrawString(line2, fName, fgNo, r2, sfCenter);
                    }

                    // Hlasovací text dole uvnitř karty, ale velký červeně/zeleně
                    if (!Utajene && u.HasVote)
                    {
                        // Any vote other than Pro or Proti is shown as ZDRŽEL. With Utajene
                        // nothing is written, but the background tint still shows that a vote
                        // exists.
                        string txt = (u.Vote == VoteKind.Pro) ? "PRO" : (u.Vote == VoteKind.Proti) ? "PROTI" : "ZDRŽEL";
                        Brush b = (u.Vote == VoteKind.Pro) ? Brushes.Green : (u.Vote == VoteKind.Proti) ? Brushes.Red : Brushes.DarkOrange;
                        // Demo-blocked units show a grey DEMO instead of their vote.
                        if (demoBlocked) { txt = "DEMO"; b = Brushes.Gray; }

                        // Velký text v dolní části karty
                        var rVote = new Rectangle(r.X + padX, r.Y + 36, r.Width - padX * 2, r.Bottom - (r.Y + 36) - 2);
                        using (var sfVote = new StringFormat())
                        {
                            sfVote.Alignment = StringAlignment.Center;
                            sfVote.LineAlignment = StringAlignment.Center;
                            e.Graphics.DrawString(txt, fVote, b, rVote, sfVote);
                        }
                    }


                }
                                // ============================
                // EXTRA: mm-karty vpravo od karty 125
                // ============================
                if (ExtraBoxesEnabled && Units != null && Units.Count >= 125)
                {
                    // Both cards share card 125's row and height. Box 2 has its split at 0.33 and
                    // no divider line.
                    var r125 = GetCardRect(124);
                    var box1Rect = new Rectangle(r125.Right + ExtraBoxesGapFromCard125, r125.Y, ExtraBoxW, r125.Height);
                    var box2Rect = new Rectangle(r125.Right + ExtraBoxesGapFromCard125 + ExtraBoxW + ExtraBoxesGapBetween, r125.Y, ExtraBox2W, r125.Height);


                    // Využij existující pero: penNormal (šedý tenký)
                    DrawExtraCard(e.Graphics, box1Rect, ExtraBox1TopText, ExtraBox1BottomText, penNormal, fExTop1, fNo, true, ExtraBox1BackColor);
                    DrawExtraCard(e.Graphics, box2Rect, ExtraBox2TopText, ExtraBox2BottomText, penNormal, fExTop2, fNo, false, ExtraBox2BackColor, 0.33f);

                    // Checkbox "Utajení volby" – vpravo od mm-karet
                    if (ExtraUtajeniCheckboxEnabled)
                    {
                        var box = GetExtraUtajeniBoxRect();

                        if (box != Rectangle.Empty)
                        {
                            // Čtverec vždy bílý (nezávisle na stavu)
                            using (var bg = new SolidBrush(Color.White))
                                e.Graphics.FillRectangle(bg, box);
                            e.Graphics.DrawRectangle(penNormal, box);

                            // Fajfka (2 tahy)
                            if (Utajene)
                            {
                                using (var penV = new Pen(Color.Black, 2f))
                                {
                                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                                    // Checkmark drawn in two strokes. In an 18 px box it runs from
                                    // (x+3, y+9) down to (x+8, y+14) and then up to (x+15, y+4).
                                    int ox = box.X + 3;
                                    int oy = box.Y + box.Height / 2;

                                    // krátké rameno vlevo
                                    e.Graphics.DrawLine(penV, ox, oy, box.X + box.Width / 2 - 1, box.Bottom - 4);
                                    // delší rameno vpravo
                                    e.Graphics.DrawLine(penV, box.X + box.Width / 2 - 1, box.Bottom - 4, box.Right - 3, box.Y + 4);
                                }
                            }

                            // Text vpravo od čtverce
                            var textRect = new Rectangle(box.Right + ExtraUtajeniTextGap, box.Y - 2, 260, box.Height + 4);
                            // The label rectangle is 260 px wide, wider than the 220 reserved in
                            // the hit area, and starts after the text gap.
                            using (var sf = new StringFormat())
                            {
                                sf.Alignment = StringAlignment.Near;
                                sf.LineAlignment = StringAlignment.Center;
                                e.Graphics.DrawString(ExtraUtajeniCheckboxText, fExUt, Brushes.Black, textRect, sf);
                            }
                        }
                    }

                    // Tlačítko "Okno výsledků" – vpravo od checkboxu
                    if (ExtraResultsButtonEnabled)
                    {
                        var btn = GetExtraResultsButtonRect();
                        if (btn != Rectangle.Empty)
                        {
                            var st = hoverResultsButton
                                ? PushButtonState.Hot
                                : PushButtonState.Normal;

                            // The info button is drawn only inside this results-button branch, so
                            // it is painted only when the results button is enabled and has a
                            // rectangle.
                            DrawWinFormsButton(e.Graphics, btn, ExtraResultsButtonText, fExUt, st);
					// Tlačítko "i" (Info) – obrázek v tlačítku, aby se všechno posouvalo s layoutem
					if (ExtraInfoButtonEnabled)
					{
						var ib = GetExtraInfoButtonRect();
						if (ib != Rectangle.Empty)
						{
							var stI = hoverInfoButton
								? PushButtonState.Hot
								: PushButtonState.Normal;

							// Tlačítko s obrázkem
							DrawWinFormsButton(e.Graphics, ib, "", fExUt, stI);

							// Obrázek uvnitř tlačítka
							if (_infoButtonImage != null)
							{
								int pad = 3; // padding
								// Fits the image inside the button with 3 px padding, keeping its
								// aspect ratio. With the default 33x27 button the space is 27x21;
								// a 64x64 image scales by min(0.42, 0.33) to 21x21 and is centred
								// 3 px in from the left of that space.
								var imgRect = Rectangle.Inflate(ib, -pad, -pad);
								if (imgRect.Width > 2 && imgRect.Height > 2)
								{
									// Zachovat poměr stran
									float iw = _infoButtonImage.Width;
									float ih = _infoButtonImage.Height;
									float s = Math.Min(imgRect.Width / iw, imgRect.Height / ih);
									int w = Math.Max(1, (int)(iw * s));
									int h = Math.Max(1, (int)(ih * s));

									int x = imgRect.X + (imgRect.Width - w) / 2;
									int y = imgRect.Y + (imgRect.Height - h) / 2;

									e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
									e.Graphics.DrawImage(_infoButtonImage, new Rectangle(x, y, w, h));
									return;
								}
							}
							else
							{
								// Without an image, a centred "i" is drawn through TextRenderer.
								DrawWinFormsText(e.Graphics, "i", fExUt, ib, Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
							}
						}
					}
                        }
                    }
                }
}
        }

        /// <summary>
        /// Releases the loaded info image when the control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try { _infoButtonImage?.Dispose(); } catch { }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Used only to format Meters on cards.
        /// </summary>
        private static readonly CultureInfo CzCulture = CultureInfo.GetCultureInfo("cs-CZ");
    }
}
