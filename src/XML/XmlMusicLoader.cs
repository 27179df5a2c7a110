/*
 * Reads soundtrack.xml with one forward-only XmlReader through a Theme, Group, Segment nesting.
 * ReadThemes walks sibling Theme elements and hands each theme's subtree to ReadGroups, which
 * hands each group's subtree to ReadTracks. Each level reads a child subtree and closes it, which
 * moves the parent reader to the end of that element, so the next sibling search starts there. The
 * constructor leaves the reader on the first Theme for ReadThemes, and Close releases the file.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using MusicManager.Music;

namespace MusicManager.XML
{
    class XmlMusicLoader
    {
        private XmlReader reader;
        public bool IsClosed { get; private set; } = false;

        public XmlMusicLoader(string path)                      // soundtrack.xml file passed in
        {
            reader = XmlReader.Create(path);
            // Positions the reader on the first Theme so ReadThemes can start there; a file
            // without one throws here.
            if (!reader.ReadToDescendant("Theme"))
                throw new Exception("Given *.xml file contains no Themes or Themes were already read");
        }

        private List<MusicTrack> ReadTracks(XmlReader segmentReader)            // Reads the tracks of one group
        {
            List<MusicTrack> tracks = new List<MusicTrack>();

            bool run = true;
            // segmentReader must sit on a Segment; each pass reads one, and the loop ends when no
            // sibling Segment follows or after 2000 tracks.
            for(int i = 0; i < 2000 & run; ++i)
            {
                // Get data to construct MusicTrack object:
                XmlReader subReader = segmentReader.ReadSubtree();

                subReader.ReadToDescendant("Name");
                string name = subReader.ReadElementContentAsString();

                // ReadToNextSibling only moves forward, so Name, AudioData and ThemeId must appear
                // in this order inside a Segment.
                subReader.ReadToNextSibling("AudioData");
                XmlReader pathReader = subReader.ReadSubtree();
                pathReader.ReadToDescendant("Path");

                string path = pathReader.ReadElementContentAsString();
                pathReader.Close();                                     // Leaves subReader on </AudioData>

                subReader.ReadToNextSibling("ThemeId");
                int type = subReader.ReadElementContentAsInt();
                subReader.Close();                                      // Leaves segmentReader on </Segment>

                // The ThemeId number is cast to the game's MusicTheme enum without a range check.
                tracks.Add(new MusicTrack(name, path, (TaleWorlds.MountAndBlade.MusicTheme)type));
                run = segmentReader.ReadToNextSibling("Segment");
            }

            return tracks;
        }

        private List<MusicGroup> ReadGroups(XmlReader groupReader)           // Reads the groups of one theme
        {
            List<MusicGroup> groups = new List<MusicGroup>();

            bool run = true;
            for (int i = 0; i < 2000 & run; ++i)
            {
                // Get data to construct MusicGroup object:
                XmlReader subReader = groupReader.ReadSubtree();

                subReader.ReadToDescendant("Name");
                string name = subReader.ReadElementContentAsString();
                groups.Add(new MusicGroup(name));

                // Uses ReadTracks()
                subReader.ReadToFollowing("Segment");
                List<MusicTrack> tracks = ReadTracks(subReader);
                subReader.Close();                                      // Leaves groupReader on </Group>

                // groups[i] is the group added in this pass, because exactly one group is added
                // per iteration.
                for (int j = 0; j < tracks.Count; ++j)
                    groups[i].Add(tracks[j]);

                run = groupReader.ReadToNextSibling("Group");
            }

            return groups;
        }

        public MusicTheme[] ReadThemes()                                // Grabs every theme/track/group from soundtrack.xml
        {
            bool run = true;
            List<MusicTheme> themes = new List<MusicTheme>();

            for (int i = 0; i < 2000 & run; ++i)
            {
                XmlReader topReader = reader.ReadSubtree();

                topReader.ReadToDescendant("Name");
                string name = topReader.ReadElementContentAsString();
                topReader.ReadToNextSibling("Id");
                int id = topReader.ReadElementContentAsInt();
                topReader.ReadToNextSibling("ThemeTypeInt");
                MusicTheme.ThemeType type = (MusicTheme.ThemeType)topReader.ReadElementContentAsInt();

                themes.Add(new MusicTheme(name, id, type));
                topReader.ReadToFollowing("Group");
                List<MusicGroup> groups = ReadGroups(topReader);
                topReader.Close();                                      // Leaves reader on </Theme>

                // themes[i] works the same way: one theme is added per pass, so index i is the
                // current one.
                for (int j = 0; j < groups.Count; ++j)
                    themes[i].Add(groups[j]);

                run = reader.ReadToNextSibling("Theme");
            }

            return themes.ToArray();
        }

        public void Close()                               // Close soundtrack.xml file
        {
            IsClosed = true;
            reader.Close();
        }
    }

    /// <summary>
    /// Holds one Segment's values; MusicType is the game's own theme enum, not
    /// MusicManager.XML.MusicTheme.
    /// </summary>
    class MusicTrack            // One Track from soundtrack.xml
    {
        public string Path { get; }
        public string Name { get; }
        public TaleWorlds.MountAndBlade.MusicTheme MusicType { get; }

        public MusicTrack(string name, string path, TaleWorlds.MountAndBlade.MusicTheme type)
        {
            Path = path;
            Name = name;
            MusicType = type;
        }
    }
}
