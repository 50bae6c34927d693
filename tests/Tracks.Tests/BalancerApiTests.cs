/*
 * Calls the balancer's client API over HTTP on the running Tracks.Web from the shared fixture,
 * then reads the results back through web.Db. The tests cover registering clients, online status,
 * handing out and finishing job executions, package download, crash logs and the project list.
 * Tests that need rows create their own client or repository through the fixture, so they depend
 * neither on their order nor on what other tests left in the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Tracks.Web.Balancer.Lib.Models;
using Xunit;

namespace Tracks.Tests
{
    /// <summary>
    /// Every class in the TracksWeb collection shares one fixture instance, and xUnit runs the
    /// tests of a collection one after another.
    /// </summary>
    [Collection("TracksWeb")]
    public class BalancerApiTests
    {
        /// <summary>
        /// The client controller's route prefix. Action names are appended to it, and FinishJob and
        /// download also take query parameters.
        /// </summary>
        private const string Api = "/api/balancer/client/";
        private readonly TracksWebFixture web;

        public BalancerApiTests(TracksWebFixture web)
        {
            this.web = web;
        }

        /// <summary>
        /// UpdateClient with ClientId 0 registers a new client and replies with its id as plain
        /// text.
        /// </summary>
        private int RegisterClient()
        {
            return int.Parse(web.PostJsonText(Api + "UpdateClient", new { ClientId = 0, Name = "client", LastIP = "" }));
        }

        [Fact]
        public void UpdateClientRegistersUpdatesAndRefusesAnUnknownClient()
        {
            int clientId = RegisterClient();

            Assert.True(clientId > 0);
            // A known id is updated and the reply is "0". An id that no client has is refused with
            // "-1", so 999999 must be higher than any id the tests create.
            Assert.Equal("0", web.PostJsonText(Api + "UpdateClient", new { ClientId = clientId, Name = "renamed", LastIP = "" }));
            Assert.Equal("renamed", web.Db(db => db.Client.Single(c => c.ClientId == clientId).Name));
            Assert.Equal("-1", web.PostJsonText(Api + "UpdateClient", new { ClientId = 999999, Name = "nobody", LastIP = "" }));
        }

        [Fact]
        public void GetStatusIsOfflineAfterFifteenMinutes()
        {
            // getStatus takes a last-seen time as its body. At 14 minutes ago it is Online and at
            // 16 it is Offline, so the cut-off lies between them, with a minute to spare on each
            // side for the time the request takes.
            Assert.Equal("Online", web.PostJsonText(Api + "getStatus", DateTime.Now.AddMinutes(-14)));
            Assert.Equal("Offline", web.PostJsonText(Api + "getStatus", DateTime.Now.AddMinutes(-16)));
        }

        [Fact]
        public void FindJobHandsOutAFreeJobExecutionWithConfigValuesAndForDate()
        {
            // State 2 is Running. The repository's first free job execution is expected over [0,
            // 50) in steps of 10, for 1 January 2020, with a branch config value of main.
            Repository repository = web.AddRepository(2);
            int clientId = RegisterClient();

            // The reply holds the execution id, its interval, the project name and a dictionary in
            // which every config value is a list. ForDate is added to that dictionary as one more
            // entry.
            var sender = JObject.Parse(web.PostJsonText(Api + "FindJob", new { actualClientID = clientId, projectID = repository.ProjectId }));

            int executionId = (int)sender["executionId"];
            JobExecution jobExecution = web.Db(db => db.JobExecution.Single(j => j.JobExecutionId == executionId));
            Assert.Equal(clientId, jobExecution.ClientId);
            // Handing out a job assigns it to the client and sets StartedAt.
            Assert.NotNull(jobExecution.StartedAt);
            Assert.Equal(0, (long)sender["intervalFrom"]);
            Assert.Equal(50, (long)sender["intervalTo"]);
            Assert.Equal(10, (int)sender["intervalStep"]);
            Assert.Equal(repository.Project.Name, (string)sender["projectName"]);
            Assert.Equal("main", (string)sender["dictionary"]["branch"][0]);
            Assert.Equal(new DateTime(2020, 1, 1), (DateTime)sender["dictionary"]["ForDate"][0]);

            // Marking the config item type as System.Int32 makes the stored string unconvertible.
            // FindJob then fails with 500 instead of handing the job out.
            Repository unconvertible = web.AddRepository(2);
            web.Db(db => { db.ConfigValue.Include(c => c.ConfigItem.ConfigItemType).Single(c => c.RepositoryId == unconvertible.RepositoryId).ConfigItem.ConfigItemType.DataType = "System.Int32"; return db.SaveChanges(); });
            Assert.Equal(HttpStatusCode.InternalServerError, web.PostJson(Api + "FindJob", new { actualClientID = clientId, projectID = unconvertible.ProjectId }).StatusCode);
        }

        [Fact]
        public void FindJobSkipsARepositoryTypeTheClientIsLimitedOn()
        {
            Repository repository = web.AddRepository(2);
            int clientId = RegisterClient();
            var sender = JObject.Parse(web.PostJsonText(Api + "FindJob", new { actualClientID = clientId, projectID = repository.ProjectId }));

            // The limit query parameter, in sortable "s" format, keeps this client away from the
            // repository's type until tomorrow. Status 1 with nothing completed still finishes the
            // job, and the reply is "1".
            string finished = web.PostJsonText(Api + "FinishJob?limit=" + DateTime.Now.AddDays(1).ToString("s"),
                new { clientId, jobExecutionId = (int)sender["executionId"], status = 1, completed = 0 });

            Assert.Equal("1", finished);
            // The limited client gets 204 for the same project, while a newly registered client
            // still gets a job.
            Assert.Equal(HttpStatusCode.NoContent, web.PostJson(Api + "FindJob", new { actualClientID = clientId, projectID = repository.ProjectId }).StatusCode);
            Assert.Equal(HttpStatusCode.OK, web.PostJson(Api + "FindJob", new { actualClientID = RegisterClient(), projectID = repository.ProjectId }).StatusCode);
        }

        [Fact]
        public void FinishJobSplitsAtCompletedAndRefusesOtherClientsAndFinishedJobs()
        {
            Repository repository = web.AddRepository(2);
            int clientId = RegisterClient();
            int executionId = (int)JObject.Parse(web.PostJsonText(Api + "FindJob", new { actualClientID = clientId, projectID = repository.ProjectId }))["executionId"];

            // The codes are -2 when another client holds the execution, 1 on success, and -3 when
            // the execution has already finished.
            Assert.Equal("-2", web.PostJsonText(Api + "FinishJob", new { clientId = clientId + 1, jobExecutionId = executionId, status = 1, completed = 0 }));
            // Status 0 with 20 completed closes [0, 20) and puts the rest, [20, 50), into a new
            // execution that no client holds.
            Assert.Equal("1", web.PostJsonText(Api + "FinishJob", new { clientId, jobExecutionId = executionId, status = 0, completed = 20 }));
            Assert.Equal("-3", web.PostJsonText(Api + "FinishJob", new { clientId, jobExecutionId = executionId, status = 1, completed = 0 }));

            List<JobExecution> jobExecutions = web.Db(db => db.JobExecution.Where(j => j.RepositoryId == repository.RepositoryId).OrderBy(j => j.JobExecutionId).ToList());
            JobExecution split = jobExecutions.Single(j => j.JobExecutionId == executionId);
            Assert.Equal((0, 20), (split.IntervalFrom, split.IntervalTo));
            Assert.NotNull(split.FinishedAt);
            // The split-off execution is created last, so it has the highest id of this
            // repository's executions.
            JobExecution rest = jobExecutions.Last();
            Assert.Equal((20, 50), (rest.IntervalFrom, rest.IntervalTo));
            Assert.Null(rest.ClientId);
        }

        [Fact]
        public void DownloadReturnsTheJobExecutableZipNamedByItsVersion()
        {
            RepositoryVersion version = web.AddRepositoryVersion();
            web.AddPackage(version);

            using (var client = new HttpClient())
            {
                // download takes the repository type name as arg1. The response's file name is the
                // job executable's version.
                HttpResponseMessage response = client.GetAsync(web.BaseUrl + Api + "download?arg1=" + version.RepositoryType.Name).Result;

                Assert.Equal(version.JobExecutable.JobExecutableVersion, response.Content.Headers.ContentDisposition.FileName);
                var entries = new ZipArchive(response.Content.ReadAsStreamAsync().Result).Entries;
                // The fixture's package is a zip that holds a single Job.dll.
                Assert.Equal("Job.dll", entries.Single().FullName);
            }
        }

        [Fact]
        public void SaveClientLogWritesTheLogAndAClientCrashRow()
        {
            int clientId = RegisterClient();

            // The log text is sent as the JSON body. It is written to a file, and a ClientCrash
            // row records that file's folder and name.
            Assert.Equal(HttpStatusCode.OK, web.PostJson(Api + "saveClientLog?clientId=" + clientId, "it crashed").StatusCode);

            ClientCrash crash = web.Db(db => db.ClientCrash.Single(c => c.ClientId == clientId));
            Assert.Equal("it crashed", File.ReadAllText(Path.Combine(crash.LogPath, crash.LogName)));
        }

        [Fact]
        public void GetAllProjectsMapsIdsToNames()
        {
            Repository repository = web.AddRepository(1);

            // GetAllProjects takes no body. It replies with an object whose keys are project ids
            // as text and whose values are the project names.
            var projects = JObject.Parse(web.PostJsonText(Api + "GetAllProjects", null));

            Assert.Equal(repository.Project.Name, (string)projects[repository.ProjectId.ToString()]);
        }
    }
}
