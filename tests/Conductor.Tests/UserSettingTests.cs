/*
 * Checks what UserSetting keeps: the last player connected on each Wi-Fi network, the option to
 * create a player that is not recorded, and app settings. Each check reads the settings after
 * UserSetting.Reload has been called on the written values. The EndPoint record lets a test build
 * a player from an existing connection through TalvoraFactory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talvora.Core;
using Talvora.Core.Abstractions;
using Talvora.Core.Player;
using Talvora.Core.Setting;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class UserSettingTests
    {
        [Fact]
        public async Task TheLastPlayerIsRememberedForItsWifiAndFoundAgain()
        {
            using var player = await TestPlayer.ConnectAsync("Talvora Loft");
            // Connecting with a network name is what ties this player to that Wi-Fi.
            Assert.True(await player.Talvora.ConnectAsync("LoftWifi"));
            UserSetting.Reload();

            // The player is looked up by network name, and the one found can connect again.
            var last = await TalvoraBrowser.GetLastConnectedTalvoraAsync("LoftWifi");

            Assert.Equal("Talvora Loft", last.Name);
            Assert.True(await last.ConnectAsync("LoftWifi"));
            await last.DisconnectAsync();
            Assert.True(UserSetting.Setting.HasConfigForTalvoraName("Talvora Loft"));
            // A network no player was connected on gives null.
            Assert.Null(await TalvoraBrowser.GetLastConnectedTalvoraAsync("OtherWifi"));
        }

        [Fact]
        public async Task APlayerCreatedNotToBeRememberedIsNotRecorded()
        {
            using var player = await TestPlayer.ConnectAsync("Talvora ACS");
            var endPoint = new EndPoint("Talvora ACS", player.Talvora.ConnectionInfo);
            // Passing false creates a player that is not to be remembered.
            var acs = TalvoraFactory.Create(endPoint, false);

            Assert.True(await acs.ConnectAsync("AcsWifi"));
            await acs.DisconnectAsync();

            // Even after a successful connect, nothing is recorded for that Wi-Fi.
            Assert.Null(await TalvoraBrowser.GetLastConnectedTalvoraAsync("AcsWifi"));
        }

        [Fact]
        public void AppSettingsArePersisted()
        {
            var keywords = new Dictionary<EViewType, List<string>> { [EViewType.Composer] = new List<string> { "bach", "ravel" } };
            UserSetting.Setting.App.Set(FieldsForAppConfig.search_recentKeywords_map, keywords);
            UserSetting.Setting.App.Set(FieldsForAppConfig.ViewType, EViewType.Albums);
            UserSetting.Reload();

            var app = UserSetting.Setting.App;

            // The second argument is the default Get returns when nothing is stored; the assertion
            // compares the dictionaries by content.
            Assert.Equal(keywords, app.Get(FieldsForAppConfig.search_recentKeywords_map, new Dictionary<EViewType, List<string>>()));
            Assert.Equal(EViewType.Albums, app.Get(FieldsForAppConfig.ViewType, EViewType.Song));
        }

        /// <summary>
        /// Pairs a name with connection info as the ITalvoraEndPoint passed to
        /// TalvoraFactory.Create.
        /// </summary>
        private sealed record EndPoint(string Name, ConnectionInfo ConnectionInfo) : ITalvoraEndPoint;
    }
}
