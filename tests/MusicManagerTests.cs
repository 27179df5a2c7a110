using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MusicManager.XML;
using Xunit;

namespace MusicManager.Tests
{
    public class MusicManagerTests                  // One class: its tests run one at a time, as they change the current directory
    {
        private class Game : global::MusicManager.MusicManager
        {
            public void Load()                      // The game calls the protected member the same way
            {
                OnSubModuleLoad();
            }

            public MusicTheme[] Themes => (MusicTheme[])typeof(global::MusicManager.MusicManager).GetField("themes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        private static string NewGame(string soundtrack)            // A game folder, its bin/Win64_Shipping_Client the current directory
        {
            string root = Path.Combine(Path.GetTempPath(), "mm-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(root, "bin/Win64_Shipping_Client"));
            Directory.CreateDirectory(Path.Combine(root, "music"));
            Directory.CreateDirectory(Path.Combine(root, "Modules/MusicManager"));
            File.WriteAllText(Path.Combine(root, "music/soundtrack.xml"), soundtrack);
            Directory.SetCurrentDirectory(Path.Combine(root, "bin/Win64_Shipping_Client"));
            return root;
        }

        private static string Load(Game game)
        {
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            game.Load();
            return log.ToString();
        }

        [Fact]
        public void LoadReadsThemesGroupsAndTracks()
        {
            NewGame(@"<?xml version=""1.0"" encoding=""utf-8""?>
<SoundTrack>
  <Theme>
    <Name>Calm</Name>
    <Id>10</Id>
    <ThemeTypeInt>1</ThemeTypeInt>
    <Groups>
      <Group>
        <Name>Day</Name>
        <Segments>
          <Segment>
            <Name>Morning</Name>
            <AudioData>
              <Path>day/a.ogg</Path>
            </AudioData>
            <ThemeId>2</ThemeId>
          </Segment>
          <Segment>
            <Name>Noon</Name>
            <AudioData>
              <Path>day/b.ogg</Path>
            </AudioData>
            <ThemeId>4</ThemeId>
          </Segment>
        </Segments>
      </Group>
      <Group>
        <Name>Night</Name>
        <Segments>
          <Segment>
            <Name>Moon</Name>
            <AudioData>
              <Path>night/c.ogg</Path>
            </AudioData>
            <ThemeId>6</ThemeId>
          </Segment>
        </Segments>
      </Group>
    </Groups>
  </Theme>
  <Theme>
    <Name>Siege</Name>
    <Id>20</Id>
    <ThemeTypeInt>3</ThemeTypeInt>
    <Groups>
      <Group>
        <Name>Walls</Name>
        <Segments>
          <Segment>
            <Name>Ram</Name>
            <AudioData>
              <Path>siege/d.ogg</Path>
            </AudioData>
            <ThemeId>8</ThemeId>
          </Segment>
          <Segment>
            <Name>Ladder</Name>
            <AudioData>
              <Path>siege/e.ogg</Path>
            </AudioData>
            <ThemeId>9</ThemeId>
          </Segment>
        </Segments>
      </Group>
    </Groups>
  </Theme>
</SoundTrack>");
            Game game = new Game();

            string log = Load(game);

            Assert.Contains("MusicManager successfully loaded!", log);
            string read = string.Join(" ", game.Themes.Select((MusicTheme t) => $"{t.Name},{t.ID},{t.Type}:" + string.Join("|", Enumerable.Range(0, t.Count).Select((int g) =>
                t[g].Name + "=" + string.Join(",", Enumerable.Range(0, t[g].Count).Select((int k) => $"{t[g][k].Name}@{t[g][k].Path}#{(int)t[g][k].MusicType}"))))));
            Assert.Equal("Calm,10,Campaign:Day=Morning@day/a.ogg#2,Noon@day/b.ogg#4|Night=Moon@night/c.ogg#6 Siege,20,Battle:Walls=Ram@siege/d.ogg#8,Ladder@siege/e.ogg#9", read);
        }

        [Fact]
        public void LoadOfSoundtrackWithoutThemeLogsFailure()
        {
            NewGame("<SoundTrack><Other/></SoundTrack>");
            Game game = new Game();

            string log = Load(game);

            Assert.Contains("Failed to read soundtrack.xml's Themes! Error: Given *.xml file contains no Themes or Themes were already read", log);
            Assert.Contains("Failed to load MusicManager!", log);
            Assert.Null(game.Themes);
        }
    }
}
