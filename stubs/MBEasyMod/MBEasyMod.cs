// Stand-in for the MBEasyMod library, which no registry serves: its console log and its popups, shown on the console.
using System;

namespace MBEasyMod
{
    public static class MBConsole
    {
        public static void Log(string line)
        {
            Console.WriteLine(line);
        }
    }
}

namespace MBEasyMod.Notification
{
    public static class MBPopup
    {
        public static void ShowSimpleAlertPopup(string title, string text, string button, Action action)
        {
            Show(title, text, new string[] { button }, new Action[] { action });
        }

        public static void ShowSimpleNotificationPopup(string title, string text, string button, Action action)
        {
            Show(title, text, new string[] { button }, new Action[] { action });
        }

        public static void ShowSimplePopup(string title, string text, string affirmative, string negative, Action affirmativeAction, Action negativeAction)
        {
            Show(title, text, new string[] { affirmative, negative }, new Action[] { affirmativeAction, negativeAction });
        }

        private static void Show(string title, string text, string[] buttons, Action[] actions)      // Runs the action of the button typed on standard input
        {
            Console.WriteLine("== " + title + " ==\n" + text + "\n[" + string.Join("] [", buttons) + "]");
            for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                int chosen = Array.FindIndex(buttons, (string button) => button.Equals(line.Trim(), StringComparison.OrdinalIgnoreCase));
                if (chosen >= 0)
                {
                    actions[chosen]();
                    return;
                }
                Console.WriteLine("Type one of: " + string.Join(", ", buttons));
            }
        }
    }
}
