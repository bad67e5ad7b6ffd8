/*
 * Tests AnyoungBrowser's search against Discovery responders started on loopback addresses, each
 * disposed when its test ends. The checks cover the order of the results and the fields read from
 * each reply, the TalvoraFound event, and the Excluded and Exclusive model filters. They also
 * check that a malformed UDP reply sent to Discovery.ReplyPort during a search is dropped.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Anyoung;
using TalvoraDevice;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class DiscoveryTests
    {
        [Fact]
        public async Task TwoPlayersAreFoundAndListedByName()
        {
            // Zeta is started first and has the lower address, so the expected order of Alpha then
            // Zeta can only come from sorting by name.
            using var second = new Discovery(Network.Player("Talvora Zeta", "W20", "127.0.0.1"));
            using var first = new Discovery(Network.Player("Talvora Alpha", "A100", "127.0.0.2"));
            var browser = new AnyoungBrowser();
            var reported = 0;
            browser.TalvoraFound += (sender, e) => reported++;

            var players = await browser.SearchAsync();

            Assert.Equal(new[] { "Talvora Alpha", "Talvora Zeta" }, players.Select(p => p.Name));
            // TalvoraFound fires once for each player: two players, two calls.
            Assert.Equal(2, reported);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), players[0].IPAddress);
            Assert.Equal("A100", players[0].ModelCode);
            // No version is passed to Network.Player. The value checked here is the one the
            // responder sends.
            Assert.Equal("v3.01.011", players[0].Version);
        }

        [Fact]
        public async Task ExcludedAndExclusiveModelsFilterTheResultAndExclusionWins()
        {
            using var a = new Discovery(Network.Player("A", "W20", "127.0.0.1"));
            using var b = new Discovery(Network.Player("B", "A100", "127.0.0.2"));
            using var c = new Discovery(Network.Player("C", "A10", "127.0.0.3"));
            var browser = new AnyoungBrowser();

            // Excluded removes W20, which leaves B (A100) and C (A10).
            var excluded = await browser.SearchAsync(new SearchOption { Excluded = { "W20" } });
            // Exclusive keeps only W20 and A10, and Excluded then removes A10, leaving A. When a
            // model is named in both lists, exclusion wins.
            var exclusive = await browser.SearchAsync(new SearchOption { Exclusive = { "W20", "A10" }, Excluded = { "A10" } });

            Assert.Equal(new[] { "B", "C" }, excluded.Select(p => p.Name));
            Assert.Equal(new[] { "A" }, exclusive.Select(p => p.Name));
        }

        [Fact]
        public async Task AReplyWithFewerThanFourFieldsIsSkipped()
        {
            using var player = new Discovery(Network.Player("Whole", "W20", "127.0.0.1"));
            var browser = new AnyoungBrowser();
            // The search is started without await so that the broken reply can arrive while it is
            // still listening.
            var search = browser.SearchAsync();
            using (var sender = new UdpClient())
            {
                // This reply has only three colon-separated fields. A reply needs at least four to
                // be taken, so "Broken" must not be listed.
                var reply = Encoding.ASCII.GetBytes("<<ACK>>:Broken:W20");
                // The 100 ms pause gives the search time to start before the reply is sent.
                await Task.Delay(100);
                await sender.SendAsync(reply, reply.Length, "127.0.0.1", Discovery.ReplyPort);
            }

            var players = await search;

            Assert.Equal(new[] { "Whole" }, players.Select(p => p.Name));
        }
    }
}
