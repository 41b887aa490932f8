/*
 * Models one voting unit: an id, a name, a non-negative meters value, a selection flag, the
 * current vote and the UTC time that vote was last set. Device states are mapped to votes by
 * StavToVote and applied with a debounce window. Manual setting skips the debounce. Both paths
 * report whether the vote changed. Static helpers turn semicolon-separated import lines into units
 * and accept a comma or a dot as the decimal mark for meters.
 */
using System;
using System.Globalization;

namespace HS125
{
    public enum VoteKind
    {
        None = -1,
        Zdrzel = 0,
        Pro = 1,
        Proti = 2
    }

    public class VotingUnit
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        public double Meters { get; private set; } // informativně
        public bool Selected { get; set; }

        // hlas
        public VoteKind Vote { get; private set; } = VoteKind.None;
        public bool HasVote => Vote != VoteKind.None;

        // čas posledního hlasu
        public DateTime LastVoteAt { get; private set; } = DateTime.MinValue;

        public VotingUnit(int id, string name, double meters)
        {
            // The parser checks the id before calling this constructor, so TryParseDataLine never
            // reaches this throw.
            if (id <= 0) throw new ArgumentException("Id musí být > 0");
            Id = id;
            Name = (name ?? "").Trim();
            // Negative meters are clamped, so -3 is stored as 0.
            Meters = meters < 0 ? 0 : meters;
        }

        public void ResetVote()
        {
            Vote = VoteKind.None;
            // MinValue means no vote yet, so the next device vote is not debounced.
            LastVoteAt = DateTime.MinValue;
        }

        // Stav z hlasovacího zařízení: 0->Vzdrzel, 1->Pro, 2->Proti
        public bool ApplyVoteFromStav(int stav, int debounceMs)
        {
            VoteKind newVote = StavToVote(stav);
            // Unknown states such as 3 or -1 return false and leave the timestamp untouched.
            if (newVote == VoteKind.None) return false;

            var now = DateTime.UtcNow;
            // With debounceMs 500, a second state arriving 300 ms after any earlier vote, manual
            // ones included, is dropped even if it differs.
            if (LastVoteAt != DateTime.MinValue && (now - LastVoteAt).TotalMilliseconds < debounceMs)
                return false;

            bool changed = (Vote != newVote);
            Vote = newVote;
            // The time is refreshed even for an identical vote, so repeated states keep extending
            // the window.
            LastVoteAt = now;
            return changed;
        }

        public bool SetVoteManual(VoteKind vote)
        {
            if (Vote == vote) return false;
            Vote = vote;
            LastVoteAt = DateTime.UtcNow;
            return true;
        }

        public static VoteKind StavToVote(int stav)
        {
            switch (stav)
            {
                case 0: return VoteKind.Zdrzel;
                case 1: return VoteKind.Pro;
                case 2: return VoteKind.Proti;
                default: return VoteKind.None;
            }
        }

        // Import řádků: "ID;Jméno;Metry"
        public static bool TryParseDataLine(string line, out VotingUnit unit, out string error)
        {
            unit = null;
            error = null;

            if (string.IsNullOrWhiteSpace(line))
            {
                error = "Prázdný řádek.";
                return false;
            }

            // A name containing ';' yields more than three parts and is rejected.
            var parts = line.Split(';');
            if (parts.Length != 3)
            {
                error = "Špatný formát. Očekávám: ID;Jméno;Metry";
                return false;
            }

            if (!int.TryParse(parts[0].Trim(), out int id) || id <= 0)
            {
                error = "Neplatné ID.";
                return false;
            }

            string name = (parts[1] ?? "").Trim();
            if (name.Length == 0)
            {
                error = "Chybí jméno.";
                return false;
            }

            if (!TryParseMeters(parts[2], out double meters))
            {
                error = "Neplatné metry (např. 12,5).";
                return false;
            }

            unit = new VotingUnit(id, name, meters);
            return true;
        }

        public static bool TryParseMeters(string text, out double meters)
        {
            meters = 0;
            if (text == null) return false;
            // "12,5" and "12.5" both give 12.5, while "1,234.5" becomes "1.234.5" and fails.
            return double.TryParse(text.Trim().Replace(',', '.'),
                                   NumberStyles.Float,
                                   CultureInfo.InvariantCulture,
                                   out meters);
        }
    }
}
