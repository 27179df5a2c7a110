/*
 * Keeps a named, ordered list of tracks, filled by XmlMusicLoader from one Group element; the
 * indexer checks its bounds before reading the list.
 */
using System.Collections.Generic;
using System;
using MusicManager.XML;

namespace MusicManager.Music
{
    class MusicGroup                                    // One group of tracks from soundtrack.xml
    {
        private List<MusicTrack> tracks = new List<MusicTrack>();
        public int Count { get => tracks.Count; }

        public MusicTrack this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= tracks.Count)
                    throw new ArgumentOutOfRangeException();

                return tracks[idx];
            }
        }

        public string Name { get; }

        public MusicGroup(string name)
        {
            Name = name;
        }

        public void Add(MusicTrack track)
        {
            tracks.Add(track);
        }

        /// <summary>
        /// An out-of-range index throws from the list indexer rather than returning false; if a
        /// track was added twice, the first copy is removed, not necessarily the one at idx.
        /// </summary>
        public bool RemoveAt(int idx)
        {
            return Remove(tracks[idx]);
        }

        public bool Remove(MusicTrack track)
        {
            return tracks.Remove(track);
        }
    }
}
