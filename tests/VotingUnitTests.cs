/*
 * Unit tests of VotingUnit. They check the error message TryParseDataLine gives for each malformed
 * line and meter parsing with either decimal separator, with negative meters clamped to zero. They
 * also check how votes from device states and manual choices interact.
 */
using HS125;
using Xunit;

namespace HS125.Tests
{
    public class VotingUnitTests
    {
        /// <summary>
        /// Note that "1,200.5" is rejected, so a grouping separator is not read as part of the
        /// number.
        /// </summary>
        [Theory]
        [InlineData("", "Prázdný řádek.")]
        [InlineData("1;Jan;2;3", "Špatný formát. Očekávám: ID;Jméno;Metry")]
        [InlineData("0;Jan;2", "Neplatné ID.")]
        [InlineData("1; ;2", "Chybí jméno.")]
        [InlineData("1;Jan;1,200.5", "Neplatné metry (např. 12,5).")]
        public void DataLineErrors(string line, string expected)
        {
            Assert.False(VotingUnit.TryParseDataLine(line, out var unit, out var error));
            Assert.Null(unit);
            Assert.Equal(expected, error);
        }

        [Fact]
        public void MetersTakeCommaOrDotAndNegativesBecomeZero()
        {
            Assert.True(VotingUnit.TryParseMeters(" 12,5 ", out double comma));
            Assert.True(VotingUnit.TryParseMeters("12.5", out double dot));
            Assert.Equal(12.5, comma);
            Assert.Equal(12.5, dot);

            Assert.True(VotingUnit.TryParseDataLine("7; Veselý Martin ;-3", out var unit, out _));
            Assert.Equal("Veselý Martin", unit.Name);
            Assert.Equal(0, unit.Meters);
        }

        [Fact]
        public void DeviceStateIsDebouncedAndUnknownStatesIgnored()
        {
            var u = new VotingUnit(1, "Jan", 10);
            // State 7 is not a known state: the call returns false and no vote is set.
            Assert.False(u.ApplyVoteFromStav(7, 0));
            Assert.False(u.HasVote);

            Assert.True(u.ApplyVoteFromStav(1, 60000));
            // A change to state 2 passed with the same second argument, 60000, is refused and PRO
            // stays, while the same change passed with 0 is then accepted.
            Assert.False(u.ApplyVoteFromStav(2, 60000));
            Assert.Equal(VoteKind.Pro, u.Vote);

            Assert.True(u.ApplyVoteFromStav(2, 0));
            Assert.Equal(VoteKind.Proti, u.Vote);

            u.ResetVote();
            // After ResetVote, state 0 yields ZDRŽEL, so 0 counts as a vote, not as no vote.
            Assert.True(u.ApplyVoteFromStav(0, 60000));
            Assert.Equal(VoteKind.Zdrzel, u.Vote);
        }

        [Fact]
        public void ManualVoteReportsChangeAndStartsDebounce()
        {
            var u = new VotingUnit(1, "Jan", 10);
            Assert.True(u.SetVoteManual(VoteKind.Pro));
            Assert.False(u.SetVoteManual(VoteKind.Pro));
            // A manual vote also makes a device change passed with 60000 be refused, so PRO stays.
            Assert.False(u.ApplyVoteFromStav(2, 60000));
            Assert.Equal(VoteKind.Pro, u.Vote);
            // Setting None clears the vote and is reported as a change.
            Assert.True(u.SetVoteManual(VoteKind.None));
            Assert.False(u.HasVote);
        }
    }
}
