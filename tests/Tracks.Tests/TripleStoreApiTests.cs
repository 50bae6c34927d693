/*
 * Drives the triple-store endpoints of the shared running app with form and JSON posts, checking
 * status codes and then reading stored graphs back through the fixture. Because every test hits
 * the same server and stores, each uses its own repository and job URIs or freshly seeded
 * repositories to stay independent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Tracks.Web.Balancer.Lib.Models;
using VDS.RDF;
using Xunit;

namespace Tracks.Tests
{
    [Collection("TracksWeb")]
    public class TripleStoreApiTests
    {
        /// <summary>
        /// Namespace that "git:" prefixes are expected to expand to; assertions compare full
        /// predicate URIs against it.
        /// </summary>
        private const string Git = "http://dordelix.teldatix.sk/ontologies/GitOnto#";
        private readonly TracksWebFixture web;

        public TripleStoreApiTests(TracksWebFixture web)
        {
            this.web = web;
        }

        private HttpStatusCode PostForm(string path, params (string, string)[] fields)
        {
            using (var client = new HttpClient())
            {
                // Tuples become form fields in the given order; only the status code is returned.
                var content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
                return client.PostAsync(web.BaseUrl + path, content).Result.StatusCode;
            }
        }

        private HttpStatusCode CreateRepository(string repositoryUri)
        {
            // Type and name are fixed, so only the repository URI varies between calls.
            return PostForm("/api/triplestore/repository", ("RepositoryUri", repositoryUri), ("RepositoryTypeUri", "http://example.org/type/git"), ("Name", "repository"));
        }

        [Fact]
        public void CreateRepositoryRefusesASecondRepositoryWithTheSameUri()
        {
            Assert.Equal(HttpStatusCode.OK, CreateRepository("http://example.org/repository/1"));
            Assert.Equal(HttpStatusCode.BadRequest, CreateRepository("http://example.org/repository/1"));
        }

        [Fact]
        public void CreateJobNeedsItsRepositoryAndSaveStepResultsStoresTheStepInTheJobGraph()
        {
            // Status is not asserted; the repository only has to exist for the job below.
            CreateRepository("http://example.org/repository/2");
            (string, string) executable = ("JobExecutableUri", "http://example.org/executable/1");

            Assert.Equal(HttpStatusCode.NotFound, PostForm("/api/triplestore/job/CreateJob", ("JobUri", "http://example.org/job/0"), ("RepositoryUri", "http://example.org/repository/none"), executable));
            Assert.Equal(HttpStatusCode.OK, PostForm("/api/triplestore/job/CreateJob", ("JobUri", "http://example.org/job/2"), ("RepositoryUri", "http://example.org/repository/2"), executable));
            // PostJson serializes the N-Triples line as a JSON string. Job 0 was refused above, so
            // no job exists for it.
            Assert.Equal(HttpStatusCode.NotFound, web.PostJson("/api/triplestore/job/SaveStepResults?jobUri=http://example.org/job/0", "<http://example.org/a> <http://example.org/b> \"c\" .").StatusCode);
            Assert.Equal(HttpStatusCode.OK, web.PostJson("/api/triplestore/job/SaveStepResults?jobUri=http://example.org/job/2", "<http://example.org/a> <http://example.org/b> \"c\" .").StatusCode);

            // Single requires the job graph to hold exactly one triple after the save.
            Assert.Equal("c", ((ILiteralNode)web.Graph("http://example.org/job/2").Triples.Single().Object).Value);
        }

        [Fact]
        public void CreateTripleStoresItsPredicateValues()
        {
            // The indexed names bind to list parameters, pairing object 0 with predicate 0.
            Assert.Equal(HttpStatusCode.OK, PostForm("/api/triplestore/triple", ("TripleUri", "http://example.org/triple/1"), ("JobUri", "http://example.org/job/1"), ("ObjectValues[0]", "Alice"), ("PredicateValues[0]", "git:author")));

            Assert.Contains(web.Graph(null).Triples, t => t.Predicate.ToString() == Git + "author" && ((ILiteralNode)t.Object).Value == "Alice");
        }

        [Fact]
        public void PostGraphFromDeamonStoresTheDescribedPredicatesInTheRepositoryGraph()
        {
            // A project with state id 2 is accepted by the endpoint, while state 4 in the next
            // test is refused.
            Repository repository = web.AddRepository(2);
            int jobExecutionId = web.FirstJobExecutionId(repository);

            Assert.Equal(HttpStatusCode.OK, web.PostGraphFromDeamon(jobExecutionId, "git:author", "stack:undescribed"));
            // The first triple has a URI object and the second a literal, checking that a literal
            // after a URI object is still stored; passing a JObject makes PostJson send it
            // unchanged.
            string uriObjectThenLiteral = "{'triples':{'$values':[{'s':{'uri':'http://example.org/commit/2'},'p':{'value':'git:author'},'o':{'uri':'http://example.org/x'}},"
                + "{'s':{'uri':'http://example.org/commit/3'},'p':{'value':'git:author'},'o':{'value':'Carol'}}]}}";
            Assert.Equal(HttpStatusCode.OK, web.PostJson("/api/triplestore/rdf/PostGraphFromDeamon?jobExecutionsId=" + jobExecutionId, JObject.Parse(uriObjectThenLiteral)).StatusCode);

            IGraph graph = web.Graph(TracksWebFixture.GraphUri(repository));
            Assert.Contains(graph.Triples, t => t.Predicate.ToString() == Git + "author");
            // The predicate with the "stack:" prefix must be absent after the post.
            Assert.DoesNotContain(graph.Triples, t => t.Predicate.ToString().EndsWith("#undescribed"));
            Assert.Contains(graph.Triples, t => t.Object is ILiteralNode literal && literal.Value == "Carol");
        }

        [Fact]
        public void PostGraphFromDeamonRefusesAnUnknownJobExecutionAndAClosedProject()
        {
            Repository closed = web.AddRepository(4);
            int jobExecutionId = web.FirstJobExecutionId(closed);

            // No execution has this id, so the request is refused.
            Assert.Equal(HttpStatusCode.BadRequest, web.PostGraphFromDeamon(999999, "git:author"));
            Assert.Equal(HttpStatusCode.BadRequest, web.PostGraphFromDeamon(jobExecutionId, "git:author"));
        }
    }
}
