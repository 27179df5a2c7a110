/*
 * Holds the sha and url of the commit a tag points to.
 */
namespace MusicManager.Versioning
{
    class MMCommit
    {
        public string sha { get; }

        public string url { get; }
    }
}
