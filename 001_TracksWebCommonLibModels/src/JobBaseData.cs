/*
 * A plain holder of three settable string URIs for a job, each null until set.
 */
namespace Tracks.Web.Common.Lib.Models
{
    public class JobBaseData
    {
        public string JobUri { get; set; }
        public string JobExecutableUri { get; set; }
        public string RepositoryUri { get; set; }
    }
}
