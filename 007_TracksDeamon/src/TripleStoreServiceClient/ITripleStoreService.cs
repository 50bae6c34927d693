/*
 * Declares an async sender of dotNetRDF triples for a job execution id, plus a test-triple
 * builder.
 */
using VDS.RDF;

namespace TracksDeamon.TripleStoreServiceClient
{
    public interface ITripleStoreService
    {
        System.Threading.Tasks.Task<bool> SendTriplesGraphAsync(System.Collections.Generic.IEnumerable<Triple> graph, long jobExecutionsId);
        System.Collections.Generic.IEnumerable<Triple> createTestRDFGraph();
    }
}
