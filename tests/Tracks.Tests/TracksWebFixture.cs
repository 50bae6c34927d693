/*
 * Hosts the web app in-process on a real Kestrel socket, with its content root and SQLite database
 * in a fresh temporary folder, and gives tests helpers to seed balancer data, post JSON and read
 * triple-store graphs. ConfigureWebHost registers a startup filter whose middleware runs ahead of
 * the app's pipeline and counts graph posts into a field on the fixture. Seeding goes through Db,
 * which opens a new scope per call, so each helper saves with its own context. AddRepository
 * therefore re-reads the version that AddRepositoryVersion saved. The xunit collection shares one
 * fixture across its test classes, and DisposeAsync stops the host before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Tracks.Web.Balancer.Lib.Models;
using Tracks.Web.Balancer.Lib.Strategies;
using Tracks.Web.TripleStore.Lib.StorageHelpers;
using VDS.RDF;
using Xunit;

namespace Tracks.Tests
{
    /// <summary>
    /// Tracks.Web as its Program starts it, on Kestrel at a loopback port, with a temporary SQLite
    /// file. The working directory is the test output folder, which holds a copy of Ontologies/.
    /// </summary>
    public class TracksWebFixture : WebApplicationFactory<Tracks.Web.Program>
    {
        /// <summary>
        /// Field initializers run before the constructor, so the folder exists before StartServer
        /// triggers ConfigureWebHost, which points the content root and database into it.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("tracks-web").FullName;

        public TracksWebFixture()
        {
            // Port 0 lets the OS choose a free port. This must precede StartServer so the factory
            // binds a real socket rather than an in-memory server, which the plain HttpClient
            // calls below need.
            UseKestrel(0);
            StartServer();
            // The bound address is known only after StartServer. Paths are appended directly, so
            // callers pass them with a leading slash.
            BaseUrl = Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        public string BaseUrl { get; }

        /// <summary>
        /// How many requests reached api/triplestore/rdf/PostGraphFromDeamon.
        /// </summary>
        public int GraphPosts;

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // The filter wraps the app's own startup, so its middleware sees every request before
            // the app's routing does.
            builder.ConfigureServices(services => services.AddSingleton<IStartupFilter>(new GraphPostCounter(this)));
            builder.UseContentRoot(Root);
            // Overrides the configured connection string so each run writes Tracks.db inside Root.
            builder.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + Path.Combine(Root, "Tracks.db"));
        }

        /// <summary>
        /// The scope and its context are disposed on return, so query must materialise its result,
        /// and returned entities are no longer tracked.
        /// </summary>
        public T Db<T>(Func<BalancerDbContext, T> query)
        {
            using (var scope = Services.CreateScope())
            {
                return query(scope.ServiceProvider.GetRequiredService<BalancerDbContext>());
            }
        }

        /// <summary>
        /// A repository type (day strategy) with its job executable, repository version and one
        /// string config item, as an administrator enters them.
        /// </summary>
        public RepositoryVersion AddRepositoryVersion()
        {
            // An 8-hex-character suffix keeps type names, paths and versions distinct across tests
            // that share one database.
            string typeName = "type" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var version = new RepositoryVersion
            {
                Name = typeName + "-1",
                RepositoryType = new RepositoryType { Name = typeName, Strategy = "JobExeStrategyByDay" },
                JobExecutable = new JobExecutable { JobExecutablePath = Path.Combine(Directory.GetCurrentDirectory(), "JobExecutables", typeName), JobExecutableVersion = typeName + "v1" }
            };
            // Adding the config item also inserts the version, type and executable reachable from
            // it, so one Add and SaveChanges stores the whole set and fills in version's ids.
            var configItem = new ConfigItem { Name = "branch", DefaultValue = "master", ConfigItemType = new ConfigItemType { DataType = "System.String" }, RepositoryVersion = version };
            return Db(db => { db.Add(configItem); db.SaveChanges(); return version; });
        }

        /// <summary>
        /// The version's job executable package, holding Job.dll, where the balancer's download
        /// finds it.
        /// </summary>
        public string AddPackage(RepositoryVersion version)
        {
            // For example, suffix ab12cd34 gives JobExecutables/typeab12cd34/typeab12cd34v1.zip
            // under the working directory.
            Directory.CreateDirectory(version.JobExecutable.JobExecutablePath);
            string package = Path.Combine(version.JobExecutable.JobExecutablePath, version.JobExecutable.JobExecutableVersion + ".zip");
            using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                // The entry is created empty; only its name is written.
                zip.CreateEntry("Job.dll");
            }
            return package;
        }

        /// <summary>
        /// A project in the given state with one repository, its config value and, if asked, the
        /// day strategy's job executions for one day.
        /// </summary>
        public Repository AddRepository(int projectStateId, bool withJobExecutions = true)
        {
            RepositoryVersion version = AddRepositoryVersion();
            return Db(db =>
            {
                // The version is re-read by id in this context, so EF links the existing row
                // rather than inserting the copy saved by another context.
                var repository = new Repository
                {
                    Name = "repo" + version.RepositoryTypeId,
                    MaxIntervalSize = 50,
                    IntervalStep = 10,
                    RepositoryVersion = db.RepositoryVersion.Single(v => v.RepositoryVersionId == version.RepositoryVersionId),
                    Project = new Project { Name = "project" + version.RepositoryTypeId, ProjectStateId = projectStateId }
                };
                db.Add(repository);
                // Saving here assigns RepositoryId before the ConfigValue below refers to it.
                db.SaveChanges();
                db.Add(new ConfigValue { ConfigItemId = db.ConfigItem.Single(c => c.RepositoryVersionId == version.RepositoryVersionId).ConfigItemId, RepositoryId = repository.RepositoryId, Value = "main" });
                if (withJobExecutions)
                {
                    // The executions for that single day are saved together with the config value
                    // by the SaveChanges that follows.
                    db.AddRange(new JobExeStrategyByDay().CreateJobExeForDay(repository, new DateTime(2020, 1, 1)));
                }
                db.SaveChanges();
                return repository;
            });
        }

        /// <summary>
        /// Joins project and repository names with an underscore, so it needs repository.Project
        /// loaded, as AddRepository leaves it.
        /// </summary>
        public static string GraphUri(Repository repository)
        {
            return "http://localhost:3030/Tracks/data/" + repository.Project.Name + "_" + repository.Name;
        }

        public IGraph Graph(string graphUri)
        {
            IGraph graph = new Graph();
            // Loads through the app's own connector, so tests see what the server stored.
            Services.GetRequiredService<IStorageFactory>().CreateConnector().LoadGraph(graph, graphUri);
            return graph;
        }

        /// <summary>
        /// Posts a step graph in the shape PostGraphFromDeamon reads: one triple per predicate.
        /// </summary>
        public HttpStatusCode PostGraphFromDeamon(int jobExecutionId, params string[] predicates)
        {
            // Each predicate yields one triple with the same subject and literal object; two
            // predicates give two triples that differ only in predicate.
            var triples = predicates.Select(p => new { s = new { uri = "http://example.org/commit/1" }, p = new { value = p }, o = new { value = "Alice" } });
            // The triples sit under a "$values" key inside "triples", the nesting the endpoint's
            // reader expects.
            return PostJson("/api/triplestore/rdf/PostGraphFromDeamon?jobExecutionsId=" + jobExecutionId, new Dictionary<string, object> { ["triples"] = new Dictionary<string, object> { ["$values"] = triples } }).StatusCode;
        }

        public int FirstJobExecutionId(Repository repository)
        {
            // No ordering is given, so this is whichever execution the database returns first;
            // callers only need one that belongs to the repository.
            return Db(db => db.JobExecution.First(j => j.RepositoryId == repository.RepositoryId).JobExecutionId);
        }

        public HttpResponseMessage PostJson(string path, object body)
        {
            using (var client = new HttpClient())
            {
                // Blocks on the result. The default completion option buffers the response body,
                // so it stays readable after the client is disposed.
                return client.PostAsync(BaseUrl + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            }
        }

        public string PostJsonText(string path, object body)
        {
            return PostJson(path, body).Content.ReadAsStringAsync().Result;
        }

        public override async System.Threading.Tasks.ValueTask DisposeAsync()
        {
            // The host stops first; clearing the pools then closes pooled SQLite connections that
            // would otherwise keep Tracks.db open and make the delete fail.
            await base.DisposeAsync();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Startup filter that counts requests to the graph-posting endpoint into the fixture's
    /// GraphPosts.
    /// </summary>
    internal class GraphPostCounter : IStartupFilter
    {
        private readonly TracksWebFixture web;

        public GraphPostCounter(TracksWebFixture web)
        {
            this.web = web;
        }

        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
        {
            return app =>
            {
                app.Use((context, nextMiddleware) =>
                {
                    // StartsWithSegments compares whole segments, ignoring case and the query
                    // string.
                    if (context.Request.Path.StartsWithSegments("/api/triplestore/rdf/PostGraphFromDeamon"))
                        Interlocked.Increment(ref web.GraphPosts);
                    return nextMiddleware();
                });
                // Calling next after Use keeps the counter ahead of everything the app adds.
                next(app);
            };
        }
    }

    /// <summary>
    /// The name matches the Collection attribute on test classes. Those tests run one after another
    /// against one fixture, so their data accumulate in the same stores.
    /// </summary>
    [CollectionDefinition("TracksWeb")]
    public class TracksWebCollection : ICollectionFixture<TracksWebFixture> { }
}
