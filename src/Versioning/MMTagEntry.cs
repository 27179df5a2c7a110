/*
 * Maps one entry of the tags JSON array onto properties; MMUpdater sorts tags by Version, bound
 * from the name field, and downloads from ZipballUrl.
 */
using System;
using System.Text.Json.Serialization;

namespace MusicManager.Versioning
{
    class MMTagEntry
    {
        [JsonPropertyName("name")]
        public Version Version { get; set; }

        [JsonPropertyName("zipball_url")]
        public string ZipballUrl { get; set; }

        [JsonPropertyName("tarball_url")]
        public string TarballUrl { get; }

        [JsonPropertyName("node_id")]
        public string NodeID { get; }

        [JsonPropertyName("commit")]
        public MMCommit Commit { get; } = new MMCommit();
    }
}
