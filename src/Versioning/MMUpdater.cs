using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Data;
using System.Text.Json;

namespace MusicManager.Versioning
{
    /// <summary>
    /// Singleton that finds the newest tag, downloads its zipball and swaps it into the module
    /// folder.
    /// </summary>
    public class MMUpdater
    {
        #region Singleton

        private static MMUpdater instance = null;

        /// <summary>
        /// The first access creates the instance and starts the version check.
        /// </summary>
        public static MMUpdater Instance
        {
            get
            {
                if (instance == null)
                    instance = new MMUpdater();

                return instance;
            }
        }

        #endregion


        private MMTagEntry[] tagEntries = null;

        public Version LatestVersion { get; private set; }
        public bool CanUpdate { get => LatestVersion != null && LatestVersion.CompareTo(currentVersion) > 0; }                 // True if LatestVersion is newer than currentVersion

        /// <summary>
        /// Compared with tag versions. For example, tag 0.1.0 is greater than 0.0.1, so CanUpdate
        /// turns true.
        /// </summary>
        private Version currentVersion = new Version("0.0.1");

        public event EventHandler<string> Log;
        public event EventHandler<Exception> ErrorOccured;
        public event EventHandler<TimeSpan> DownloadFinished;

        private MMUpdater()             // instance = MMUpdater.Instance; -> calls private constructor
        {
            Task.Run(GetLatestVersion).ContinueWith((task) =>
            {
                // Reports the inner exception rather than the task's AggregateException.
                if (task.IsFaulted)                     // A network failure or an empty tag list reaches the user
                    ErrorOccured?.Invoke(this, task.Exception.InnerException);
                else
                    LatestVersion = task.Result;
            });
        }

        private async Task<Version> GetLatestVersion()                      // Grabs all tags and sorts out the latest one
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.ParseAdd("MusicManager");               // GitHub's API refuses requests without one
            HttpResponseMessage msg = await client.GetAsync(Environment.GetEnvironmentVariable("MUSICMANAGER_TAGS_URL") ?? "https://api.github.com/repos/example-owner/MusicManager/tags");

            // Returns 0.0.0 after reporting. That never exceeds currentVersion, so CanUpdate stays
            // false.
            if(!msg.IsSuccessStatusCode)
            {
                ErrorOccured?.Invoke(this, new Exception(msg.StatusCode.ToString()));
                return new Version("0.0.0");
            }

            string stringResult = await msg.Content.ReadAsStringAsync();

            // Sorted numerically and ascending, so 1.10.0 comes after 1.9.0, unlike a string sort.
            tagEntries = JsonSerializer.Deserialize<MMTagEntry[]>(stringResult).OrderBy((MMTagEntry tag) => tag.Version).ToArray();    // Sorts out all tags by their name/version

            // An empty tag list makes Last throw, which faults the task.
            return tagEntries.Last().Version;               // Get the last version if the previous sort worked
        }

        private async Task<bool> DownloadMod(Version version)
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.ParseAdd("MusicManager");
            
            // Exact match only. Version treats missing parts as lower, so 1.2 does not equal
            // 1.2.0.
            MMTagEntry tag = tagEntries.FirstOrDefault((MMTagEntry t) => t.Version.CompareTo(version)==0);         // Gets download link matching with the version we are trying to download

            if(tag == null)
            {
                MMTagEntry[] sortedByClosest = tagEntries.OrderBy((MMTagEntry t) => t.Version.CompareTo(version)).ToArray();        // Report error and return if wrong
                ErrorOccured?.Invoke(this, new VersionNotFoundException($"Invalid version! Version requested: {version}, Closest comparable version: {sortedByClosest[0].Version}"));
                return false;
            }

            HttpResponseMessage msg;
            try
            {
                msg = await client.GetAsync(tag.ZipballUrl);
            }
            catch (Exception err)                        // Report error and return if the server can't be reached or times out
            {
                ErrorOccured?.Invoke(this, err);
                return false;
            }

            if (!msg.IsSuccessStatusCode)               // Report error and return if wrong
            {
                ErrorOccured?.Invoke(this, new Exception(msg.StatusCode.ToString()));
                return false;
            }

            // Download the zip, temporarily named: MusicManager.zip
            using (Stream stream = File.Open("MusicManager.zip", FileMode.Create))            // Closed even if the copy fails
            {
                await msg.Content.CopyToAsync(stream);
            }
            return true;
        }

        /// <summary>
        /// Order matters: extract, read the top folder name while the zip still exists, delete the
        /// zip, remove the old folder, then move.
        /// </summary>
        public async void DownloadAndInstall(Version version)
        {
            Log?.Invoke(this, "Started downloading 'MusicManager'...");
            DateTime start = DateTime.Now;
            if (!await DownloadMod(version))
                return;
            Log?.Invoke(this, "Downloaded 'MusicManager'! Installing files...");
            // Extraction throws if a file already exists, so the zipball's top folder must differ
            // from existing module folders.
            ZipFile.ExtractToDirectory("MusicManager.zip", "../../Modules");
            string top;
            using (ZipArchive zip = ZipFile.OpenRead("MusicManager.zip"))
                top = zip.Entries[0].FullName.Split('/')[0];                // The zipball's own top folder

            File.Delete("MusicManager.zip");
            // Directory.Move throws if the target exists, so the old folder is removed first.
            Directory.Delete("../../Modules/MusicManager", true);
            Directory.Move("../../Modules/" + top, "../../Modules/MusicManager");
            Log?.Invoke(this, "Finished installing files for 'MusicManager'!");
            DownloadFinished?.Invoke(this, DateTime.Now.Subtract(start));
        }

        public void DownloadAndInstallLatest()
        {
            DownloadAndInstall(LatestVersion);
        }

        public void RestartGame()
        {
            string filePath = Process.GetCurrentProcess().MainModule.FileName;           // The game's own executable
            Process.Start(filePath, string.Join(" ", Environment.GetCommandLineArgs()));
            // Exits right after starting the new process so the two game instances do not overlap.
            Environment.Exit(0);
        }
    }
}
