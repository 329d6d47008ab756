/*
 * Holds one user image's identifiers, height and URL; no width is stored.
 */
namespace Obsalin
{
    public class OlxUserImages
    {
        public string external_id { set; get; }
        public int height { get; set; }
        public long id { set; get; }
        public string url { set; get; }
    }
}
