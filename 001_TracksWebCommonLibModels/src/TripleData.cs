/*
 * A plain holder of a triple URI, a job URI and two string lists, which start null rather than
 * empty.
 */
using System.Collections.Generic;

namespace Tracks.Web.Common.Lib.Models
{
    public class TripleData
    {
        public string TripleUri { get; set; }
        public List<string> ObjectValues { get; set; }
        public List<string> PredicateValues { get; set; }
        public string JobUri { get; set; }
    }
}
