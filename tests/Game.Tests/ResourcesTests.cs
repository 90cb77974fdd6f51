using System.IO;
using System.Linq;
using BetterPlayerPrefs;
using DranoNex;
using Neutron;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryLevelPassesTheKernelCheckWithTwoColours()
        {
            Fresh.Engine();
            var levelX = JsonConvert.DeserializeObject<NeutronLevel>(((TextAsset)Resources.Load("NeutronData/LevelX")).text);
            Assert.Equal(17, NeutronCampagne.Levels.Length);

            foreach (var level in NeutronCampagne.Levels.Append(levelX))
            {
                Assert.True(level.Maps.SelectMany(x => x).SelectMany(y => y).Where(c => c != 0).Distinct().Count() >= 2, level.Name);
                NeutronLevelManager.SetNextlevel(level, -1);
                SceneManager.LoadScene("NeutronLevel");
                EngineHost.Frame();
                EngineHost.Frame();
                Assert.Equal("NeutronLevel", SceneManager.GetActiveScene().name);
                Assert.Equal(level.GrayChips, NeutronLevelManager.GrayChips.Count);
            }
        }

        [Theory]
        [InlineData("english", "Error while activating the card")]
        [InlineData("french", "Erreur lors de l'activation de la carte")]
        [InlineData("german", "Fehler beim Aktivieren der Karte")]
        [InlineData("spanish", "Error al activar la tarjeta")]
        [InlineData("arabic", "حدث خطأ أثناء تفعيل البطاقة")]
        public void EachLanguageTranslatesLongestSourceFirst(string language, string expected)
        {
            Fresh.Engine("Mainmenu");
            LanguageHelper.SetLanguage(language);
            Translator.Reload();

            Assert.Equal(language, Translator.Current.Language);
            Assert.Equal(expected, Translator.Current.Translate("Error while activating the card"));
        }

        [Fact]
        public void TableLineWithTwoSeparatorsIsRefused()
        {
            Fresh.Engine("Mainmenu");
            Assert.NotNull(Translator.Current);
            var path = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Translates", "broken.txt");
            File.WriteAllText(path, "Play|Jouer|Spielen\n");
            try
            {
                LanguageHelper.SetLanguage("broken");
                Assert.Throws<InvalidDataException>(Translator.Reload);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
