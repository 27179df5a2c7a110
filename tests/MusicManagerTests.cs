using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MusicManager.Versioning;
using MusicManager.XML;
using Xunit;

namespace MusicManager.Tests
{
    public class MusicManagerTests                  // One class: its tests run one at a time, as they change the current directory
    {
        static MusicManagerTests()                  // Before anything touches MMUpdater.Instance: the stand-in GitHub API over three releases
        {
            // A Guid in the name keeps each run's releases apart from earlier runs left in the
            // temp folder.
            string releases = Path.Combine(Path.GetTempPath(), "mm-releases-" + Guid.NewGuid());
            // Compared as strings, 1.9.0 would come after 1.10.0; compared as versions, 1.10.0 is
            // highest, which the update test expects.
            foreach (string version in new string[] { "0.9.0", "1.10.0", "1.9.0" })
            {
                Directory.CreateDirectory(Path.Combine(releases, version, "bin"));
                // The dll's text is its own version, so a test can read which release was
                // installed.
                File.WriteAllText(Path.Combine(releases, version, "bin/MusicManager.dll"), version);
            }
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            GitHub.Program.Start(port, releases);
            Environment.SetEnvironmentVariable("MUSICMANAGER_TAGS_URL", "http://127.0.0.1:" + port + "/repos/example-owner/MusicManager/tags");
        }

        /// <summary>
        /// Opens the protected load hook to the tests and reads the private themes field by
        /// reflection.
        /// </summary>
        private class Game : global::MusicManager.MusicManager
        {
            public void Load()                      // The game calls the protected member the same way
            {
                OnSubModuleLoad();
            }

            /// <summary>
            /// Null when loading failed, as the missing-theme test checks.
            /// </summary>
            public MusicTheme[] Themes => (MusicTheme[])typeof(global::MusicManager.MusicManager).GetField("themes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        /// <summary>
        /// Modules/MusicManager exists so an update has a target and patch notes have a place; the
        /// root is returned for tests to build paths from.
        /// </summary>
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

        private static MMUpdater Updater()                          // Once its tags are fetched; popups choose nothing
        {
            Console.SetIn(new StringReader(""));
            // Polls for up to 60000 ms until LatestVersion is set, and fails the test if it never
            // is.
            Assert.True(SpinWait.SpinUntil(() => MMUpdater.Instance.LatestVersion != null, 60000));
            return MMUpdater.Instance;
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
            // Flattens the themes as "Name,ID,Type:Group=Segment@Path#MusicType" with groups
            // joined by "|" and themes by spaces, so Calm's first group gives
            // "Day=Morning@day/a.ogg#2,Noon@day/b.ogg#4".
            string read = string.Join(" ", game.Themes.Select((MusicTheme t) => $"{t.Name},{t.ID},{t.Type}:" + string.Join("|", Enumerable.Range(0, t.Count).Select((int g) =>
                t[g].Name + "=" + string.Join(",", Enumerable.Range(0, t[g].Count).Select((int k) => $"{t[g][k].Name}@{t[g][k].Path}#{(int)t[g][k].MusicType}"))))));
            // ThemeTypeInt 1 reads as Campaign and 3 as Battle; each segment's ThemeId becomes its
            // MusicType number.
            Assert.Equal("Calm,10,Campaign:Day=Morning@day/a.ogg#2,Noon@day/b.ogg#4|Night=Moon@night/c.ogg#6 Siege,20,Battle:Walls=Ram@siege/d.ogg#8,Ladder@siege/e.ogg#9", read);
        }

        [Fact]
        public void LoadOfSoundtrackWithoutThemeLogsFailure()
        {
            // Well-formed XML with no Theme element.
            NewGame("<SoundTrack><Other/></SoundTrack>");
            Game game = new Game();

            string log = Load(game);

            Assert.Contains("Failed to read soundtrack.xml's Themes! Error: Given *.xml file contains no Themes or Themes were already read", log);
            Assert.Contains("Failed to load MusicManager!", log);
            Assert.Null(game.Themes);
        }

        [Fact]
        public async Task UpdateInstallsHighestVersion()
        {
            string game = NewGame("<SoundTrack/>");
            // A file from the installed version that a clean install must remove.
            File.WriteAllText(Path.Combine(game, "Modules/MusicManager/old.txt"), "0.0.1");
            TaskCompletionSource<TimeSpan> finished = new TaskCompletionSource<TimeSpan>();
            MMUpdater updater = Updater();
            // TrySet calls keep a second raised event from throwing on a task that is already
            // complete.
            updater.DownloadFinished += (object o, TimeSpan time) => finished.TrySetResult(time);
            updater.ErrorOccured += (object o, Exception err) => finished.TrySetException(err);

            Assert.Equal(new Version("1.10.0"), updater.LatestVersion);
            Assert.True(updater.CanUpdate);
            updater.DownloadAndInstall(updater.LatestVersion);
            await finished.Task.WaitAsync(TimeSpan.FromMinutes(1));            // A bound, should the install fail without an event

            Assert.Equal("1.10.0", File.ReadAllText(Path.Combine(game, "Modules/MusicManager/bin/MusicManager.dll")));
            Assert.False(File.Exists(Path.Combine(game, "Modules/MusicManager/old.txt")));
            // Checks that no downloaded MusicManager.zip is left in the current directory.
            Assert.False(File.Exists("MusicManager.zip"));
        }

        [Fact]
        public async Task UnknownVersionRaisesError()
        {
            NewGame("<SoundTrack/>");
            TaskCompletionSource<Exception> error = new TaskCompletionSource<Exception>();
            MMUpdater updater = Updater();
            updater.ErrorOccured += (object o, Exception err) => error.TrySetResult(err);

            updater.DownloadAndInstall(new Version("5.0.0"));

            // Awaited without a time bound, so this test waits for as long as no error is raised.
            Assert.IsType<VersionNotFoundException>(await error.Task);
        }

        [Fact]
        public void PatchNotesShownOnceThenDeleted()
        {
            string notes = Path.Combine(NewGame("<SoundTrack/>"), "Modules/MusicManager/MMPatchNotes.txt");
            File.WriteAllText(notes, "1.10.0: new tracks");
            StringWriter shown = new StringWriter();
            Console.SetOut(shown);
            Console.SetIn(new StringReader("No\nOK\n"));             // No to the update, should it be offered first; OK to the notes

            new Game().OnInitialState();

            Assert.Contains("MusicManager patch notes", shown.ToString());
            Assert.Contains("1.10.0: new tracks", shown.ToString());
            // The notes file is deleted once shown, so it appears only once.
            Assert.False(File.Exists(notes));
        }
    }
}
