/*
 * Checks the pairing rules on the test sync server: the two pairing-code regexes in Functies
 * against sample JSON codes, and CheckServer and CheckKoppeling against a running or absent
 * server. CheckServer returns the server time, which then serves as the base for the time-bound
 * pairing check.
 */
using System;
using System.Threading.Tasks;
using WellaTor;
using Xunit;

namespace Tests
{
    /// <summary>The rules pairing rests on: the pairing code patterns, and the server's password and id check as
    /// Functies.CheckServer/CheckKoppeling meet it on the sync server replacement.</summary>
    public class ServerTests : PhoneTest
    {
        /// <summary>
        /// The older pattern also accepts the spaced id with soort 9. Neither pattern accepts a
        /// leading space, an empty name, a quoted soort, a short id or a letter after the
        /// underscore.
        /// </summary>
        [Theory]
        [InlineData(PairCode, true, true)]
        [InlineData("{\"Id\":\"1234567_1\",\"Naam\":\"Tablet 1\",\"Server\":\"localhost\",\"Soort\":1}", false, true)]
        [InlineData("{\"Id\":\"12 34 567\",\"Naam\":\"T\",\"Server\":\"s\",\"Soort\":9,\"VestigingNaam\":\"V\"}", true, true)]
        [InlineData("{\"Id\":\"123456\",\"Naam\":\"Tablet 1\",\"Server\":\"localhost\",\"Soort\":1}", false, false)]
        [InlineData("{\"Id\":\"1234567_A\",\"Naam\":\"Tablet 1\",\"Server\":\"localhost\",\"Soort\":1}", false, false)]
        [InlineData("{\"Id\":\"1234567_1\",\"Naam\":\"\",\"Server\":\"localhost\",\"Soort\":1}", false, false)]
        [InlineData("{\"Id\":\"1234567_1\",\"Naam\":\"Tablet 1\",\"Server\":\"localhost\",\"Soort\":\"1\"}", false, false)]
        [InlineData(" " + PairCode, false, false)]
        public void PairingCodePatterns(string code, bool isNew, bool isOld)
        {
            Assert.Equal(isNew, Functies.koppelCodeNew.IsMatch(code));
            Assert.Equal(isOld, Functies.koppelCode.IsMatch(code));
        }

        [Theory]
        [InlineData("1234567_1", 0, true)]
        [InlineData("1234567_1", -30, true)]
        [InlineData("1234567_1", 30, true)]
        [InlineData("1234567_1", -60, false)]
        [InlineData("1234567_1", 60, false)]
        [InlineData("1234567_2", 0, false)]
        public async Task ServerChecksPasswordOfItsTimeAndTabletId(string id, int offsetSeconds, bool accepted)
        {
            // The server is started knowing the ids TabletId and 7654321_2.
            StartServer(TabletId, "7654321_2");
            DateTime? time = await Functies.CheckServer("localhost");
            Assert.NotNull(time);
            // The returned time must be within 5 seconds of local time.
            Assert.InRange((time.Value - DateTime.Now).TotalSeconds, -5, 5);
            // Offsets of ±30 s are accepted and ±60 s are rejected, as is the unknown id
            // 1234567_2.
            Assert.Equal(accepted, await Functies.CheckKoppeling("localhost", id, time.Value.AddSeconds(offsetSeconds)));
        }

        [Fact]
        public async Task NoServerGivesNoTimeAndNoPairing()
        {
            // With no server, CheckServer gives null and CheckKoppeling false.
            Assert.Null(await Functies.CheckServer("localhost"));
            Assert.False(await Functies.CheckKoppeling("localhost", TabletId, DateTime.Now));
        }
    }
}
