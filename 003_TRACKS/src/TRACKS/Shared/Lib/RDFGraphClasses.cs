/*
 * Plain serializable carriers. One bundles a job execution's id, interval bounds and step,
 * version, repository type, project name and configuration map. The other two hold an RDF graph as
 * a list of triples written as strings.
 */
using System;
using System.Collections.Generic;

namespace Tracks.Shared.Lib
{
    public class JobExecutionSender
    {
        /// <summary>
        /// The constructor replaces this empty map with its argument, so passing null leaves the
        /// field null.
        /// </summary>
        public Dictionary<string, List<object>> dictionary = new Dictionary<string, List<object>>();

        public int executionId;
        public long intervalFrom;
        public long intervalTo;
        public string jobExecutableVersion;
        public string repositoryTypeName;
        public string projectName;
        public int intervalStep;

        public JobExecutionSender(Dictionary<string, List<object>> dictionary, int executionId, long intervalFrom, long intervalTo, string jobExecutableVersion, string repositoryTypeName, string projectName, int intervalStep)
        {
            this.dictionary = dictionary;
            this.executionId = executionId;
            this.intervalTo = intervalTo;
            this.intervalFrom = intervalFrom;
            this.jobExecutableVersion = jobExecutableVersion;
            this.repositoryTypeName = repositoryTypeName;
            this.projectName = projectName;
            this.intervalStep = intervalStep;
        }
    }

    public class RDFGraph
    {
        public List<RDFTriple> Triples { get; set; }

        public RDFGraph()
        {
            // Starts as an empty list, not null, so triples can be added straight away.
            Triples = new List<RDFTriple>();
        }

    }

    public class RDFTriple
    {
        public string Subject { get; set; }
        public string Predicate { get; set; }
        public string Object { get; set; }
        /// <summary>
        /// Stores the three strings as given, with no check for null or format.
        /// </summary>
        public RDFTriple(string rdfsubject, string rdfpredicate, string rdfobject)
        {
            this.Subject = rdfsubject;
            this.Predicate = rdfpredicate;
            this.Object = rdfobject;

        }
    }

}
