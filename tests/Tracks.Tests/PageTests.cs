/*
 * Tests the Project, JobExecutable and JobExecution pages through their HTML. Each test creates
 * rows through the fixture, gets pages or posts forms, looks for markers in the decoded page text
 * and then checks the database. Some forms act on a project or repository chosen on an earlier
 * page and remembered for this browser. In those tests the Get that makes the choice has to come
 * before the Post.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Tracks.Web.Balancer.Lib.Models;
using Xunit;

namespace Tracks.Tests
{
    /// <summary>
    /// The pages as a browser uses them: one client keeps the session cookie and follows redirects.
    /// </summary>
    [Collection("TracksWeb")]
    public class PageTests : IDisposable
    {
        private readonly TracksWebFixture web;
        /// <summary>
        /// Each test instance has its own client, which is disposed after the test, so a selection
        /// made in one test never reaches another.
        /// </summary>
        private readonly HttpClient browser = new HttpClient();

        public PageTests(TracksWebFixture web)
        {
            this.web = web;
        }

        public void Dispose()
        {
            browser.Dispose();
        }

        private string Get(string pathAndQuery)
        {
            HttpResponseMessage response = browser.GetAsync(web.BaseUrl + pathAndQuery).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The page is HTML-decoded so that assertions can compare names and quotes as plain
            // text.
            return WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Posts a form as the pages do, with the antiforgery token of a page this browser got.
        /// </summary>
        private string Post(string path, params (string, string)[] fields)
        {
            // The hidden token has to go with the antiforgery cookie that this same client
            // received with the page. A fresh AddProject page is fetched before every post.
            string token = Regex.Match(Get("/Project/AddProject"), "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var content = new FormUrlEncodedContent(fields.Append(("__RequestVerificationToken", token)).Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
            HttpResponseMessage response = browser.PostAsync(web.BaseUrl + path, content).Result;
            // Form handlers reply, after any redirect, with a page that shows the result message
            // the tests look for.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
        }

        private Project Project(int projectId)
        {
            // SingleOrDefault returns null for a deleted project instead of throwing.
            return web.Db(db => db.Project.SingleOrDefault(p => p.ProjectId == projectId));
        }

        private int JobExecutionCount(int repositoryId)
        {
            return web.Db(db => db.JobExecution.Count(j => j.RepositoryId == repositoryId));
        }

        [Fact]
        public void ManageProjectsShowsEachProjectWithItsStateAndFinishedJobExecutions()
        {
            Repository repository = web.AddRepository(2);

            string page = Get("/");

            // Carriage returns are removed so the expected row layout matches whatever the line
            // endings are. A new repository shows 0 finished out of its 2 job executions.
            Assert.Contains("<td>" + repository.Project.Name + "</td>\n            <td>Running</td>\n            <td>0 / 2</td>", page.Replace("\r", ""));
            Assert.Contains("/Project/FormRemoveProjectWithJenna?projectId=" + repository.ProjectId, page);
        }

        [Fact]
        public void AddProjectCreatesANewProject()
        {
            Assert.Contains("name=\"projectName\"", Get("/Project/AddProject"));

            string page = Post("/Project/FormAddProject", ("projectName", "added project"));

            Assert.Contains("Project was added", page);
            // A new project starts in state 1, New.
            Assert.Equal(1, web.Db(db => db.Project.Single(p => p.Name == "added project").ProjectStateId));
        }

        [Fact]
        public void RenameProjectRenamesIt()
        {
            Repository repository = web.AddRepository(1);
            Assert.Contains("value=\"" + repository.ProjectId + "\"", Get("/Project/RenameProject?projectId=" + repository.ProjectId));

            Assert.Contains("Project renaming done", Post("/Project/FormRenameProject", ("newProjectName", "renamed " + repository.ProjectId), ("projectId", repository.ProjectId.ToString())));

            Assert.Equal("renamed " + repository.ProjectId, Project(repository.ProjectId).Name);
        }

        [Fact]
        public void RemoveProjectDeletesItAndWithJennaAlsoItsGraphs()
        {
            Repository plain = web.AddRepository(1);
            Repository withGraph = web.AddRepository(2);
            // Posts one git:author triple the way the daemon does, so the repository's graph has
            // content before it is removed.
            Assert.Equal(HttpStatusCode.OK, web.PostGraphFromDeamon(web.FirstJobExecutionId(withGraph), "git:author"));
            Assert.NotEqual(0, web.Graph(TracksWebFixture.GraphUri(withGraph)).Triples.Count);

            // The remove action refuses GET, and a POST without the antiforgery token gets 400.
            // Either way the project survives.
            Assert.NotEqual(HttpStatusCode.OK, browser.GetAsync(web.BaseUrl + "/Project/FormRemoveProject?projectId=" + plain.ProjectId).Result.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, browser.PostAsync(web.BaseUrl + "/Project/FormRemoveProject?projectId=" + plain.ProjectId, null).Result.StatusCode);
            Assert.NotNull(Project(plain.ProjectId));
            Assert.Contains("Projet was deleted", Post("/Project/FormRemoveProject", ("projectId", plain.ProjectId.ToString())));
            Assert.Contains("Projet was deleted", Post("/Project/FormRemoveProjectWithJenna", ("projectId", withGraph.ProjectId.ToString())));
            // Repeating the removal finds no project. Removing "with Jenna" also empties the
            // project's graph, as checked below.
            Assert.Contains("Select valid project", Post("/Project/FormRemoveProjectWithJenna", ("projectId", withGraph.ProjectId.ToString())));

            Assert.Null(Project(plain.ProjectId));
            Assert.Null(Project(withGraph.ProjectId));
            Assert.Equal(0, web.Graph(TracksWebFixture.GraphUri(withGraph)).Triples.Count);
        }

        [Fact]
        public void ManageRepositoriesShowsTheRepositoriesAndTheVersionsToAddOneFrom()
        {
            Repository repository = web.AddRepository(2);

            string page = Get("/Project/ManageRepositories?projectId=" + repository.ProjectId);

            Assert.Contains("<td>" + repository.Name + "</td>", page);
            Assert.Contains("<td>0 / 2</td>", page);
            // Each repository version offers an AddRepository link that carries its id.
            Assert.Contains("/Project/AddRepository?repositoryVersionId=" + repository.RepositoryVersionId, page);
        }

        private Repository AddRepositoryThroughThePages(int projectId, int repositoryVersionId, string name)
        {
            // Visiting ManageRepositories selects the project that the new repository will join.
            // The AddRepository form then lists the version's config items.
            Get("/Project/ManageRepositories?projectId=" + projectId);
            string form = Get("/Project/AddRepository?repositoryVersionId=" + repositoryVersionId);
            int configItemId = web.Db(db => db.ConfigItem.Single(c => c.RepositoryVersionId == repositoryVersionId).ConfigItemId);
            // Each config field is named by its item id and starts at master. The post below sends
            // develop instead.
            Assert.Contains("name=\"" + configItemId + "\" value=\"master\"", form);

            Assert.Contains("Repository was added", Post("/Project/FormAddRepository", ("repositoryName", name), ("maxIntervalSize", "50"), ("intervalStep", "10"), (configItemId.ToString(), "develop")));

            return web.Db(db => db.Repository.Single(r => r.Name == name));
        }

        [Fact]
        public void AddRepositoryStoresItsConfigValuesAndInAStartedProjectItsDayJobExecutions()
        {
            Repository started = web.AddRepository(2);
            Repository fresh = web.AddRepository(1, withJobExecutions: false);

            Repository addedToStarted = AddRepositoryThroughThePages(started.ProjectId, web.AddRepositoryVersion().RepositoryVersionId, "added to started " + started.ProjectId);
            Repository addedToFresh = AddRepositoryThroughThePages(fresh.ProjectId, web.AddRepositoryVersion().RepositoryVersionId, "added to fresh " + fresh.ProjectId);

            Assert.Equal("develop", web.Db(db => db.ConfigValue.Single(c => c.RepositoryId == addedToStarted.RepositoryId).Value));
            // Adding a repository to a Running project creates job executions straight away. The
            // strategy cuts 0 to 100 at size 50 into 2 per day, from 16 Sep 2008 through today
            // inclusive. For a span of 10 days that makes 2 * (10 + 1) = 22.
            Assert.Equal(2 * ((DateTime.Today - new DateTime(2008, 9, 16)).Days + 1), JobExecutionCount(addedToStarted.RepositoryId));
            // A New project gets no job executions until it is started.
            Assert.Equal(0, JobExecutionCount(addedToFresh.RepositoryId));
        }

        [Fact]
        public void UpdateRepositoryChangesItOnlyWhileTheProjectHasNoJobExecutions()
        {
            Repository fresh = web.AddRepository(1, withJobExecutions: false);
            Repository started = web.AddRepository(2);
            int configValueId = web.Db(db => db.ConfigValue.Single(c => c.RepositoryId == fresh.RepositoryId).ConfigValueId);

            // The update form names each field by its config value id and fills in the current
            // value.
            Assert.Contains("name=\"" + configValueId + "\" value=\"main\"", Get("/Project/UpdateRepository?repositoryId=" + fresh.RepositoryId));
            Assert.Contains("Repository was updated", Post("/Project/FormUpdateRepository", ("newRepositoryName", "updated " + fresh.RepositoryId), ("maxIntervalSize", "20"), ("intervalStep", "5"), (configValueId.ToString(), "release")));
            // Opening the started project's repository selects it for the next post. That update
            // is refused because the project already has job executions.
            Get("/Project/UpdateRepository?repositoryId=" + started.RepositoryId);
            Assert.Contains("Repository cant be updated", Post("/Project/FormUpdateRepository", ("newRepositoryName", "refused"), ("maxIntervalSize", "20"), ("intervalStep", "5")));

            Repository updated = web.Db(db => db.Repository.Single(r => r.RepositoryId == fresh.RepositoryId));
            Assert.Equal(("updated " + fresh.RepositoryId, 20, 5), (updated.Name, updated.MaxIntervalSize, updated.IntervalStep));
            Assert.Equal("release", web.Db(db => db.ConfigValue.Single(c => c.ConfigValueId == configValueId).Value));
            Assert.Equal(started.Name, web.Db(db => db.Repository.Single(r => r.RepositoryId == started.RepositoryId).Name));
        }

        [Fact]
        public void RemovingTheLastRepositoryClosesTheProjectAndWithJennaDeletesItsGraph()
        {
            Repository plain = web.AddRepository(2);
            Repository withGraph = web.AddRepository(2);
            web.PostGraphFromDeamon(web.FirstJobExecutionId(withGraph), "git:author");

            // Each of these projects has only one repository, so removing it closes the project
            // (state 4) and removes the repository's job executions as well.
            Assert.Contains("Repository was deleted. Project was closed.", Post("/Project/FormRemoveRepository", ("repositoryId", plain.RepositoryId.ToString())));
            Assert.Contains("Repository was deleted. Project was closed.", Post("/Project/FormRemoveRepositoryWithJenna", ("repositoryId", withGraph.RepositoryId.ToString())));
            // Repeating either removal finds no repository.
            Assert.Contains("Select valid repository", Post("/Project/FormRemoveRepository", ("repositoryId", plain.RepositoryId.ToString())));
            Assert.Contains("Select valid repository", Post("/Project/FormRemoveRepositoryWithJenna", ("repositoryId", withGraph.RepositoryId.ToString())));

            Assert.Equal(4, Project(plain.ProjectId).ProjectStateId);
            Assert.Equal(0, JobExecutionCount(plain.RepositoryId));
            Assert.Equal(0, web.Graph(TracksWebFixture.GraphUri(withGraph)).Triples.Count);
        }

        [Fact]
        public void StartProjectCreatesDayJobExecutionsAndRefusesAProjectWithoutRepositories()
        {
            Repository repository = web.AddRepository(1, withJobExecutions: false);
            // A project created through the form has no repositories, so starting it is refused
            // and it stays in state 1.
            Post("/Project/FormAddProject", ("projectName", "empty project"));
            int emptyProjectId = web.Db(db => db.Project.Single(p => p.Name == "empty project").ProjectId);

            // Starting sets state 2 and creates the day job executions. With the numbers checked
            // below, that is 2 per day.
            Assert.Contains("Project was started", Post("/Project/FormStartProject", ("projectId", repository.ProjectId.ToString())));
            Assert.Contains("Project dont have repositories", Post("/Project/FormStartProject", ("projectId", emptyProjectId.ToString())));

            Assert.Equal(2, Project(repository.ProjectId).ProjectStateId);
            Assert.Equal(2 * ((DateTime.Today - new DateTime(2008, 9, 16)).Days + 1), JobExecutionCount(repository.RepositoryId));
            Assert.Equal(1, Project(emptyProjectId).ProjectStateId);
        }

        [Fact]
        public void EndProjectClosesARunningProject()
        {
            Repository repository = web.AddRepository(2);

            Assert.Contains("Project was closed", Post("/Project/FormEndProject", ("projectId", repository.ProjectId.ToString())));

            Assert.Equal(4, Project(repository.ProjectId).ProjectStateId);
        }

        [Fact]
        public void RemoveJobExecutableDeletesTheRowAndItsZip()
        {
            JobExecutable jobExecutable = web.Db(db =>
            {
                // A unique version keeps both the row and the zip apart from other tests. The zip
                // sits at JobExecutablePath/version.zip, which is where the removal is expected to
                // delete it.
                var added = new JobExecutable { JobExecutablePath = Path.Combine(web.Root, "unused"), JobExecutableVersion = "unused" + Guid.NewGuid().ToString("N") };
                db.Add(added);
                db.SaveChanges();
                return added;
            });
            Directory.CreateDirectory(jobExecutable.JobExecutablePath);
            string zip = Path.Combine(jobExecutable.JobExecutablePath, jobExecutable.JobExecutableVersion + ".zip");
            File.WriteAllText(zip, "package");
            Assert.Contains("<td>" + jobExecutable.JobExecutableVersion + "</td>", Get("/JobExecutable/ManageJobExecutables"));

            Assert.Contains("JobExecutable was deleted", Post("/JobExecutable/FormRemoveJobExecutable", ("jobExecutableId", jobExecutable.JobExecutableId.ToString())));

            Assert.False(File.Exists(zip));
            Assert.Equal(0, web.Db(db => db.JobExecutable.Count(j => j.JobExecutableId == jobExecutable.JobExecutableId)));
        }

        [Fact]
        public void ManageJobExecutionsFiltersAndTheOtherListsShowJobExecutions()
        {
            Repository repository = web.AddRepository(2);
            int firstId = web.FirstJobExecutionId(repository);

            // entries=1 limits the list to one row, so the first execution appears and the next id
            // does not.
            string page = Get("/JobExecution/ManageJobExecutions?project=" + repository.Project.Name + "&repository=" + repository.Name + "&entries=1");

            Assert.Contains("<td>" + firstId + "</td>", page);
            Assert.DoesNotContain("<td>" + (firstId + 1) + "</td>", page);
            // The filter values are echoed back into the form fields.
            Assert.Contains("name=\"project\" value=\"" + repository.Project.Name + "\"", page);
            Assert.Contains("<h1>Job executions</h1>", Get("/JobExecution/FilterJobExecutions"));
            // Splitting on "<tr>" gives one more piece than there are rows, so the page is
            // expected to hold six rows.
            Assert.Equal(6, Get("/JobExecution/FilterJobExecutions2").Split("<tr>").Length - 1);
        }
    }
}
