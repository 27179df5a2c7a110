// Stand-in for the game's TaleWorlds.MountAndBlade assembly (the game is not rebuilt here): only what the mod uses.
namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected virtual void OnSubModuleLoad()            // The game calls it while it loads the module
        {
        }

        public virtual void OnInitialState()                // The game calls it when the main menu opens
        {
        }
    }

    public enum MusicTheme                                  // soundtrack.xml's ThemeId numbers are cast to it
    {
    }
}
