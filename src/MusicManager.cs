/*
 * Loads the mod. On submodule load it wires the updater's error, log and finish events to popups
 * and the console, then reads every theme from soundtrack.xml into themes, which stays null if
 * reading fails. The first touch of MMUpdater.Instance also starts its background check for a
 * newer tag. At the initial game state it offers the update if that check has already found a
 * newer version, then shows and deletes a patch notes file if one exists.
 */
using MBEasyMod;
using MBEasyMod.Notification;
using MusicManager.XML;
using MusicManager.Versioning;
using TaleWorlds.MountAndBlade;
using System;

namespace MusicManager
{
    public class MusicManager : MBSubModuleBase
    {
        XML.MusicTheme[] themes = null;

        protected override void OnSubModuleLoad()
        {
            MMUpdater.Instance.ErrorOccured += (object o, Exception err) =>             // Register error messages
            {
                MBPopup.ShowSimpleAlertPopup(
                    "An Error occured!",
                    err.Message,
                    "OK",
                    ()=>{}
                );
            };

            MMUpdater.Instance.Log += (object o, string log) =>                         // Forward log messages to the console
            {
                MBConsole.Log(log);
            };
            
            MMUpdater.Instance.DownloadFinished += (object o, TimeSpan time) =>         // Update process finished popup
            {
                // The colons in the format are escaped because TimeSpan custom formats need that
                // to print them as literals; 90 seconds shows as 00:01:30.
                MBPopup.ShowSimpleNotificationPopup(
                    "Download finished!",
                    "Finished installing new MusicManager!\n"+ 
                    "Elapsed time:"+time.ToString("hh\\:mm\\:ss")+"\n"+
                    "Restarting game...",
                    "OK",
                    ()=>
                    {
                        MMUpdater.Instance.RestartGame();
                    }
                );
            };

            XmlMusicLoader loader = null;
            try
            {
                // The path is relative to the process's working directory, not to the module
                // folder.
                loader = new XmlMusicLoader("../../music/soundtrack.xml");                  // A class to read soundtrack data

                themes = loader.ReadThemes();
                loader.Close();
            }
            catch (Exception err)
            {
                loader?.Close();                                                            // Frees soundtrack.xml when reading failed
                MBConsole.Log("Failed to read soundtrack.xml's Themes! Error: " + err.Message);
            }

            if(themes == null)
                MBConsole.Log("Failed to load MusicManager!");
            else
                MBConsole.Log("MusicManager successfully loaded!");
        }

        public override void OnInitialState()
        {
            // CanUpdate reads a version that a background task sets, so if the check has not
            // finished yet, no popup appears this time.
            if (MMUpdater.Instance.CanUpdate)           // Update popup when starting the game
                MBPopup.ShowSimplePopup(
                    "New Version available!",
                    "A new version of MusicManager is available! Do you want to download it?",
                    "Yes",
                    "No",
                    () =>
                    { 
                        // Returns at once; progress and failures come back through the Log,
                        // ErrorOccured and DownloadFinished handlers registered above.
                        MMUpdater.Instance.DownloadAndInstallLatest();
                    },
                    () => 
                    { }
                );

            if (System.IO.File.Exists("../../Modules/MusicManager/MMPatchNotes.txt"))           // Check for patch notes for newest version & Deletes them
            {
                // The reader stays open until the popup is dismissed and is closed in the callback
                // before the file is deleted, so the notes are shown only once.
                System.IO.StreamReader reader = new System.IO.StreamReader(@"../../Modules/MusicManager/MMPatchNotes.txt");

                MBPopup.ShowSimpleNotificationPopup(
                    "MusicManager patch notes",
                    reader.ReadToEnd(),
                    "OK",
                    ()=>            // After closing the popup, delete file
                    {
                        reader.Close();
                        System.IO.File.Delete(@"../../Modules/MusicManager/MMPatchNotes.txt");
                    }
                );
            }
        }
    }
}
