/*
 * Holds a release's version string and its download link.
 */
namespace ZalriRio
{
    public class UpdateItem
    {
        public string version;
        public string link;
    }
}
