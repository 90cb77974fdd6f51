using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ApiClient;
using BetterPlayerPrefs;
using Neutron;
using UnityEngine;
using Xunit;
using static Game.Tests.Ui;

namespace Game.Tests
{
    /// <summary>The account, purchases, sync, update check and report jobs against the servers' stand-in.</summary>
    public class ServerTests
    {
        private readonly StandinServer _server;

        public ServerTests()
        {
            Fresh.Engine();
            _server = Fresh.Server();
        }

        private static string NewPseudo() => "p" + Guid.NewGuid().ToString("N")[..10];

        /// <summary>Registers on the Register page, then signs in on the Login page, as a player does.</summary>
        private static int SignIn(string pseudo)
        {
            Load("Register");
            Type("Canvas/Username", pseudo);
            Type("Canvas/Email", pseudo + "@mail.test");
            Type("Canvas/Password", "secret");
            Click("Canvas/Register");
            Until(() => Active == "Login");
            Type("Canvas/Username", pseudo);
            Type("Canvas/Password", "secret");
            Click("Canvas/Login");
            Until(() => Active == "TalmeroAccount");
            Frames();
            return Prefs.Get<int>("UserID");
        }

        [Fact]
        public void SignInKeepsTheAccountAndItsToken()
        {
            var pseudo = NewPseudo();
            var id = SignIn(pseudo);

            Assert.Equal(_server.Store.FindUser(pseudo).ID, id);
            Assert.Equal(id, _server.Store.UserOfToken(Prefs.Get<string>("AccountToken", null, true)));
            Assert.Null(Prefs.Get<string>("AccountToken"));
            Assert.True(Prefs.Has<bool>("Premium"));
            Assert.False(Prefs.Get<bool>("Premium"));
            Until(() => Tmp("Canvas/Pseudo") == pseudo && Find("Canvas/Avatar").GetComponent<UnityEngine.UI.Image>().sprite != null);
            Click("Canvas/ManageAccount");
            Assert.Equal("https://my.talmero.xyz", Application.LastOpenedUrl);
            Click("Canvas/Disconnect");
            Assert.Equal("Mainmenu", Active);
            Assert.Equal((0, null), (Prefs.Get<int>("UserID"), Prefs.Get<string>("AccountToken", null, true)));

            Load("Login");
            Type("Canvas/Username", pseudo);
            Type("Canvas/Password", "wrong");
            Click("Canvas/Login");
            Until(() => Find("Canvas/WrongPassword").activeSelf);
            Assert.Equal("Login", Active);

            Load("Register");
            Type("Canvas/Username", pseudo);
            Type("Canvas/Email", "other@mail.test");
            Type("Canvas/Password", "secret");
            Click("Canvas/Register");
            Until(() => Find("Canvas/ErrorText").activeSelf);
            Assert.Equal("Register", Active);
        }

        [Fact]
        public void GiftCardsAreRefusedUsedOnceOrIncompatible()
        {
            SignIn(NewPseudo());
            Prefs.Set("Coins", 20);
            string Use(string code)
            {
                Find("Canvas/ErrorText").GetComponent<TMPro.TMP_Text>().text = "";
                Type("Canvas/GiftCode", code);
                Click("Canvas/UseGiftCard");
                Until(() => Tmp("Canvas/ErrorText") != "");
                return Tmp("Canvas/ErrorText");
            }
            var card = Guid.NewGuid().ToString("N");
            var other = Guid.NewGuid().ToString("N");
            _server.Store.AddGiftCard(card, "480piecestetraswap", 480);
            _server.Store.AddGiftCard(other, "10gemsothergame", 10);

            Assert.Equal("The code doesn't exist", Use("NOT-A-CARD"));
            Assert.Equal("Gift card activated !", Use(card));
            Assert.Equal(500, Prefs.Get<int>("Coins"));
            Assert.Equal("Sorry, the code is already used", Use(card));
            Assert.Equal("The code is not compatible with TetraSwap", Use(other));
            Assert.Equal(500, Prefs.Get<int>("Coins"));
        }

        [Fact]
        public void PremiumCodeEnablesPremiumAndItsLevels()
        {
            var id = SignIn(NewPseudo());
            Load("Mainmenu");
            Until(() => _server.Store.GetPrefs(id) != null);
            Load("EnablePremium");
            Type("Canvas/Code", "NOT-A-CODE");
            Click("Canvas/EnableCode");
            Until(() => Find("Canvas/IncorrectCode").activeSelf);
            Assert.False(Prefs.Get<bool>("Premium"));
            Click("Canvas/GetCode");
            Assert.Equal("https://talmero.xyz/tetraswap", Application.LastOpenedUrl);

            var code = Guid.NewGuid().ToString("N");
            _server.Store.AddPremiumCode(code);
            Type("Canvas/Code", code);
            Click("Canvas/EnableCode");
            Until(() => Active == "Mainmenu");
            Assert.True(Prefs.Get<bool>("Premium"));
            Until(() => _server.Store.GetPrefs(id).Contains("{\"Name\":\"Premium\",\"Value\":true}"));

            Until(() => Prefs.Get("cache_PremiumLevels", Array.Empty<NeutronLevel>(), true).Length == 3);
            Assert.Equal("Premium1", Prefs.Get("cache_PremiumLevels", Array.Empty<NeutronLevel>(), true)[0].DisplayName);
            Load("TalmeroAccount");
            Assert.False(Find("Canvas/Premium").activeSelf);
        }

        private static string Receive(ClientWebSocket socket)
        {
            var buffer = new byte[1 << 16];
            var text = new StringBuilder();
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            WebSocketReceiveResult result;
            do
            {
                result = socket.ReceiveAsync(buffer, timeout.Token).GetAwaiter().GetResult();
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            } while (!result.EndOfMessage);
            return text.ToString();
        }

        private static void Send(ClientWebSocket socket, string text) =>
            socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();

        [Fact]
        public void DataSyncPushesScoresCachesLevelsAndSyncsPrefs()
        {
            var pseudo = NewPseudo();
            var id = SignIn(pseudo);
            ExampleTests.StartLevel(0);
            ExampleTests.Play(false);
            Load("Mainmenu");

            Until(() => ApiInfo.TetraSwapUrl == $"http://127.0.0.1:{_server.Port}");
            Assert.Equal($"ws://127.0.0.1:{_server.Port}/bppsync", ApiInfo.BppSyncUrl);
            Until(() => _server.Store.Scores.Any(s => s.UserID == id && s.Level == "Level 1" && s.Pseudo == pseudo), 20);
            Until(() => Prefs.Get("cache_toPushToScoreboard", new List<ScoreBoardElement>(), true).Count == 0);
            Until(() => Prefs.Get<NeutronLevel?>("cache_DailyLevel") is { } daily && daily.Name.StartsWith("Daily"));
            Assert.Empty(Prefs.Get("cache_PremiumLevels", Array.Empty<NeutronLevel>(), true));

            Until(() => _server.Store.GetPrefs(id) != null);
            using var other = new ClientWebSocket();
            other.ConnectAsync(new Uri(ApiInfo.BppSyncUrl), CancellationToken.None).GetAwaiter().GetResult();
            Send(other, "user-id:" + id);
            Send(other, "user-pass:" + Prefs.Get<string>("AccountToken", null, true));
            Assert.Equal("first:" + _server.Store.GetPrefs(id), Receive(other));

            Prefs.Set("Coins", 4321);
            var sent = Prefs.GetAllAsJson();
            Prefs.UpdateServer();
            Assert.Equal("update:" + sent, Receive(other));
            Send(other, "update:" + Prefs.GetAllAsJson().Replace("4321", "777"));
            Until(() => Prefs.Get<int>("Coins") == 777);

            // Changed elsewhere while this game was away: unchanged here since, it takes them when it connects again.
            _server.Store.SetPrefs(id, Prefs.GetAllAsJson().Replace("{\"Name\":\"Coins\",\"Value\":777}", "{\"Name\":\"Coins\",\"Value\":555}"));
            DataSync.Stop();
            Until(() => Prefs.Get<int>("Coins") == 555);

            Load("Scoreboard");
            Until(() => Tmp("Canvas/LevelScores").Contains(pseudo + " : ") && Tmp("Canvas/UserScores").StartsWith("Level 1 : "));
        }

        [Fact]
        public void UpdatePanelShowsOnlyForAnotherVersion()
        {
            Load("Mainmenu");
            EngineHost.RunFor(1.5f);
            Assert.Null(Find("Canvas/UpdatePanel(Clone)"));

            var newer = StandinServer.Start(0, Application.version + ".1");
            try
            {
                Fresh.Engine();
                Fresh.PointHostsAt(newer.Port);
                Load("Mainmenu");
                Until(() => Find("Canvas/UpdatePanel(Clone)") != null);
                Click("Canvas/UpdatePanel(Clone)/UPDATE");
                Assert.Equal("https://talmero.xyz/tetraswap", Application.LastOpenedUrl);
                Click("Canvas/UpdatePanel(Clone)/IGNORE");
                Assert.False(Find("Canvas/UpdatePanel(Clone)").activeSelf);
            }
            finally
            {
                newer.Stop();
            }
        }

        [Fact]
        public void TamperedPrefsPostAReportAndAreWiped()
        {
            var marker = new System.Random().Next(100000, 999999);
            Prefs.Set("Coins", 10);
            PlayerPrefs.SetString("BetterPlayerPrefs-System.Int32", $"[{{\"Name\":\"Coins\",\"Value\":{marker}}}]");
            Load("Mainmenu");

            Until(() => Active == "Danger");
            Until(() => _server.Store.LastCorruptionReport?.Contains(marker.ToString()) == true);
            Until(() => Prefs.IsActive);
            Assert.False(PlayerPrefs.HasKey("BetterPlayerPrefs-System.Int32"));
            Until(() => Active == "Mainmenu");
            Assert.Equal(0, Prefs.Get<int>("Coins"));
        }
    }
}
