/*
 * Represents one Theme element as a name, id and theme type plus an ordered list of groups, which
 * XmlMusicLoader.ReadThemes fills after construction.
 */
using System.Collections.Generic;
using System;
using MusicManager.Music;


namespace MusicManager.XML
{
    class MusicTheme                    // One theme from soundtrack.xml
    {
        private List<MusicGroup> groups = new List<MusicGroup>();
        public int Count { get => groups.Count; }

        public MusicGroup this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= groups.Count)
                    throw new ArgumentOutOfRangeException();

                return groups[idx];
            }
        }

        public string Name { get; }
        public int ID { get; }
        public ThemeType Type { get; }      // If the Theme is a battle theme etc...

        public MusicTheme(string name, int id, ThemeType type)
        {
            Name = name;
            ID = id;
            Type = type;
        }

        public void Add(MusicGroup group)
        {
            groups.Add(group);
        }

        /// <summary>
        /// An out-of-range index throws from the list indexer rather than returning false.
        /// </summary>
        public bool RemoveAt(int idx)
        {
            return Remove(groups[idx]);
        }

        public bool Remove(MusicGroup group)
        {
            return groups.Remove(group);
        }

        /// <summary>
        /// Values are cast straight from the ThemeTypeInt number, so a number not listed here still
        /// casts without error and gives an unnamed value.
        /// </summary>
        internal enum ThemeType
        {
            Campaign = 1,
            Battle = 3,
            BattleEnd = 5,
            MainTheme = 7
        }
    }
}
