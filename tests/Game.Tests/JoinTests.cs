using System;
using BetterPlayerPrefs;
using Neutron;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Ui;

namespace Game.Tests
{
    /// <summary>The parts that the main menu and the level start join.</summary>
    public class JoinTests
    {
        public JoinTests() => Fresh.Engine();

        [Fact]
        public void PremiumPlayButtonOpensTheMapOnTheCachedPremiumLevels()
        {
            var premium = new[] { NeutronCampagne.Levels[0], NeutronCampagne.Levels[1] };
            Prefs.Set("cache_PremiumLevels", premium, true);
            Load("Mainmenu");
            Click("Canvas/PremiumLevels");

            Assert.Equal("NeutronMap", Active);
            Assert.Equal(NeutronFlecheMap.LevelsMode.PremiumDaily, NeutronFlecheMap.Mode);
            Assert.Equal(1f, Find("Canvas/Level2").GetComponent<CanvasGroup>().alpha);
            Assert.True(Find("Canvas/Level2").GetComponent<Button>().interactable);
            Assert.Equal(0f, Find("Canvas/Level3").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void DailyLevelButtonPlaysTheCachedDailyLevel()
        {
            Load("Mainmenu");
            var presence = UnityEngine.Object.FindObjectsOfType<DiscordPresence.PresenceManager>()[0];
            Click("Canvas/DailyLevel");
            Assert.Equal("Mainmenu", Active);

            var daily = NeutronCampagne.Levels[2];
            daily.Name = "Daily 3";
            daily.DisplayName = "Daily";
            Prefs.Set<NeutronLevel?>("cache_DailyLevel", daily);
            Click("Canvas/DailyLevel");
            Frames();

            Assert.Equal("NeutronLevel", Active);
            Assert.Equal("Daily", Tmp("Canvas/LevelText"));
            Assert.Equal(-1, NeutronLevelManager.CurrentIndex);
            Assert.True(presence != null);
            Assert.Equal("Daily | Playing Daily level ", $"{DiscordPresence.PresenceManager.Details} | {DiscordPresence.PresenceManager.State}");
        }

        [Fact]
        public void TutorialPressStartsTheTimer()
        {
            NeutronLevelManager.SetNextlevel(NeutronCampagne.Levels[0], 0);
            Load("NeutronLevel");
            var tutorial = Find("Canvas/Tutorials").transform.GetChild(0).gameObject;
            Assert.False(Timer.IsCounting);

            tutorial.GetComponent<Button>().onClick.Invoke();
            Frames();

            Assert.True(Timer.IsCounting);
            Assert.True(tutorial == null);
            Assert.Equal(0, Find("Canvas/Tutorials").transform.childCount);
        }
    }
}
