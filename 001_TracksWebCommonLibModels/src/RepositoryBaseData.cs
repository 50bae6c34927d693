/*
 * A plain holder of a repository's URI, type URI and name, all strings that start null.
 */
namespace Tracks.Web.Common.Lib.Models
{
    public class RepositoryBaseData
    {
        public string RepositoryUri { get; set; }
        public string RepositoryTypeUri { get; set; }
        public string Name { get; set; }
    }
}
