using System;
using VDS.RDF;
using VDS.RDF.Query;
using VDS.RDF.Storage;
using Tracks.Web.Common.Lib.Models;

namespace Tracks.Web.TripleStore.Lib.StorageHelpers
{
    public class RepositoryHelper
    {
        /// <summary>
        /// Overi existenciu repozitaru.
        /// </summary>
        /// <returns><c>true</c> if repository exists; otherwise, <c>false</c>.</returns>
        /// <param name="storageConnector"> Pripojenie na ulozisko </param>
        /// <param name="repositoryUri"> IRI repozitara </param>
        public static bool RepositoryExists(IQueryableStorage storageConnector, string repositoryUri)
        {
            // Null, blank or non-absolute IRIs return false without a query, which keeps new Uri
            // below from throwing.
            if (string.IsNullOrWhiteSpace(repositoryUri) || !Uri.IsWellFormedUriString(repositoryUri, UriKind.Absolute))
            {
                return false;
            }

            // Any rdf:type matches, not only tracks:Repository. So a job or any other typed
            // resource with this IRI also counts as an existing repository.
            var repositoryUriCheckQuery = @"SELECT ?r WHERE {@repository rdf:type ?r} LIMIT 1";

            var namedSparqlString = new SparqlParameterizedString(repositoryUriCheckQuery);
            NamespacesHelper.AddNamespaces(namedSparqlString.Namespaces);
            namedSparqlString.SetUri("repository", new Uri(repositoryUri));

            var result = storageConnector.Query(namedSparqlString.ToString()) as SparqlResultSet;
            // A reply that is not a result set counts as not existing.
            return result != null && result.Count > 0;
        }
        
        /// <summary> Vytvori graf reperezentujuci newly create repository </summary>
        /// <returns>Graf reperezentujuci newly create repository</returns>
        /// <param name="repositoryData"> Data, na zaklade ktorych sa ma urobit graf </param>
        internal static Graph RepositoryToGraph(RepositoryBaseData repositoryData)
        {
            var graph = new Graph();
            NamespacesHelper.AddNamespaces(graph.NamespaceMap);

            // RepositoryTypeUri becomes an IRI node, so it must also be absolute. Name is stored
            // only as a plain literal label.
            var repositoryGraph = graph.CreateUriNode(new Uri(repositoryData.RepositoryUri));
            graph.Assert(repositoryGraph,
                graph.CreateUriNode("rdf:type"),
                graph.CreateUriNode("tracks:Repository"));

            graph.Assert(repositoryGraph, graph.CreateUriNode("tracks:repositoryType"), graph.CreateUriNode(new Uri(repositoryData.RepositoryTypeUri)));
            graph.Assert(repositoryGraph, graph.CreateUriNode("rdfs:label"), graph.CreateLiteralNode(repositoryData.Name));

            return graph;
        }
    }
}
