using System.Collections.Generic;
using System.Linq;
using BetterPlayerPrefs;
using DranoNex;
using Neutron;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        [Fact]
        public void PrefsKeepTypedValuesAndPublicApartFromPrivate()
        {
            Fresh.Engine("Mainmenu", "Danger");
            Prefs.Set("Coins", 120);
            Prefs.Set("Coins", 7, true);
            Prefs.Set("Pseudo", "neo");
            Prefs.Set("cache", new List<int> { 1, 2 }, true);

            Assert.Equal(120, Prefs.Get<int>("Coins"));
            Assert.Equal(7, Prefs.Get<int>("Coins", 0, true));
            Assert.Equal("neo", Prefs.Get<string>("Pseudo"));
            Assert.Null(Prefs.Get<string>("Pseudo", null, true));
            Assert.Equal(new[] { 1, 2 }, Prefs.Get<List<int>>("cache", null, true));
            Assert.Equal(3, Prefs.Get("total-stars", 3));
        }

        [Fact]
        public void TamperedPrefsSendTheGameToDanger()
        {
            Fresh.Engine("Mainmenu", "Danger");
            Prefs.Set("Coins", 10);
            PlayerPrefs.SetString("BetterPlayerPrefs-System.Int32", "[{\"Name\":\"Coins\",\"Value\":99999}]");

            Assert.ThrowsAny<System.Exception>(() => Prefs.Get<int>("Coins"));
            Assert.False(Prefs.IsActive);
            EngineHost.Frame();
            Assert.Equal("Danger", SceneManager.GetActiveScene().name);
        }

        private static (string, int, float, float, float) Row(string code) =>
            RaycastCases.Elements.First(e => new RaycastCaseElement { Data = code } == e.Item1);

        [Fact]
        public void RaycastCodesPickTheirPlateau()
        {
            Assert.True(new RaycastCaseElement { Data = "1x3" } == "123");
            Assert.False(new RaycastCaseElement { Data = "1x3" } == "1234");
            Assert.True(new RaycastCaseElement { Data = "124" } != "123");

            Assert.Equal(("x0x0x0x0", 0, 0f, 0f, 0f), Row("10101010"));
            Assert.Equal(("x0x1x0x0", 1, 0f, 0f, -90f), Row("00111000"));
            Assert.Equal(("x1x0x0x1", 2, 0f, 0f, 0f), Row("11100001"));
            Assert.Equal(3, Row("11111111").Item2);
        }

        [Fact]
        public void StarButtonSpendsStarsForThreeFreeMoves()
        {
            Fresh.Engine("Mainmenu");
            NeutronChip.MovesWithStars = 0;
            var star = new GameObject("Star");
            star.AddComponent<Button>();
            star.AddComponent<StarButton>();
            EngineHost.Frame();

            for (var i = 0; i < 4; i++) star.GetComponent<Button>().onClick.Invoke();

            Assert.Equal(9, NeutronChip.MovesWithStars);
            Assert.Equal(0, Prefs.Get<int>("total-stars"));
        }

        [Fact]
        public void RadioGroupTellsWhichChildIsOn()
        {
            Fresh.Engine("Mainmenu");
            var on = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero, 100);
            var group = new GameObject("Lang").AddComponent<RadioButtonsParent>();
            group.childs = Enumerable.Range(0, 3).Select(i =>
            {
                var o = new GameObject("Radio" + i);
                o.AddComponent<Image>();
                o.AddComponent<Button>();
                var radio = o.AddComponent<RadioButton>();
                radio.on = on;
                return radio;
            }).ToArray();
            var buttons = group.childs.Select(c => c.GetComponent<Button>()).ToArray();
            foreach (var c in group.childs) c.buttons = buttons;
            group.childs[0].isOn = true;
            var checkedCount = 0;
            group.childs[2].OnChecked += (_, _) => checkedCount++;
            EngineHost.Frame();

            buttons[2].onClick.Invoke();

            Assert.Equal(2, group.value);
            Assert.Equal(1, checkedCount);
            Assert.False(group.childs[0].isOn);
            Assert.Same(on, buttons[2].image.sprite);
            Assert.Null(buttons[0].image.sprite);
        }
    }
}
