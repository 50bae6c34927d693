using System;
using VDS.RDF;
using VDS.RDF.Parsing.Handlers;
using VDS.RDF.Parsing.Tokens;
using VDS.RDF.Query;
using VDS.RDF.Storage;
using Tracks.Web.Common.Lib.Models;

namespace Tracks.Web.TripleStore.Lib.StorageHelpers
{
    public class JobHelper
    {
        /// <summary>
        /// Overi existenciu prace.
        /// </summary>
        /// <returns><c>true</c> if job exists; otherwise, <c>false</c>.</returns>
        /// <param name="storageConnector"> Pripojenie na ulozisko </param>
        /// <param name="jobUri"> IRI prace </param>
        public static bool JobExists(IUpdateableStorage storageConnector, string jobUri)
        {
            // Null, blank or non-absolute IRIs return false without a query. This also keeps new
            // Uri below from throwing.
            if (string.IsNullOrWhiteSpace(jobUri) || !Uri.IsWellFormedUriString(jobUri, UriKind.Absolute))
            {
                return false;
            }

            // @job is filled in by SetUri. The query only parses while the rdf and tracks prefixes
            // stay registered in NamespacesHelper.
            var jobUriCheckQuery = @"SELECT ?j WHERE {@job rdf:type tracks:Job} LIMIT 1";

            var namedSparqlString = new SparqlParameterizedString(jobUriCheckQuery);
            NamespacesHelper.AddNamespaces(namedSparqlString.Namespaces);
            namedSparqlString.SetUri("job", new Uri(jobUri));

            var result = storageConnector.Query(namedSparqlString.ToString()) as SparqlResultSet;
            // A reply that is not a result set counts as not existing.
            return result != null && result.Count > 0;
        }

        /// <summary>
        /// Vytvori graf reperezentujuci newly created job
        /// </summary>
        /// <returns>Graf reperezentujuci newly created job</returns>
        /// <param name="jobData"> Data, na zaklade ktorych sa ma urobit graf </param>
        public static IGraph JobToGraph(JobBaseData jobData)
        {
            var graph = new Graph();
            NamespacesHelper.AddNamespaces(graph.NamespaceMap);

            // Callers must check both IRIs first, because new Uri throws on a relative one. The
            // executable is stored as a literal, not as an IRI node.
            var jobGraph = graph.CreateUriNode(new Uri(jobData.JobUri));
            graph.Assert(jobGraph,
                graph.CreateUriNode("rdf:type"),
                graph.CreateUriNode("tracks:Job"));

            graph.Assert(graph.CreateUriNode(new Uri(jobData.RepositoryUri)),
                graph.CreateUriNode("tracks:hasJob"),
                jobGraph);

            graph.Assert(jobGraph,
                graph.CreateUriNode("rdfs:executedBy"),
                graph.CreateLiteralNode(jobData.JobExecutableUri));

            return graph;
        }
    }
}
