/*
 * Serves the administration pages for projects and their repositories: GET actions load rows from
 * BalancerDbContext into view models, and the [HttpPost] Form* actions change projects,
 * repositories, config values and job executions, then redirect to ManageProjects. Results reach
 * the next page through the session key "Message", stored as ASCII bytes and read and removed by
 * the GET actions. Other session keys carry ids from a page to its form: ManageRepositories stores
 * the project id, AddRepository the repository version id and UpdateRepository the repository id,
 * and FormAddRepository and FormUpdateRepository consume and remove them. Starting a project, or
 * adding a repository to a project that already has job executions, creates JobExecution rows day
 * by day through JobExeStrategyByDay, and the WithJenna deletions also call RdfGraphController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Tracks.Web.Balancer.Lib.Models;
using Microsoft.EntityFrameworkCore;
using Tracks.Web.Balancer.Lib.Strategies;
using Tracks.Web.TripleStore.Lib.Controllers;
using Tracks.Web.TripleStore.Lib;
using Tracks.Web.TripleStore.Lib.StorageHelpers;

              
namespace Tracks.Web.Controllers
{
    /// <summary>
    /// Antiforgery validation applies to the non-GET actions, so every [HttpPost] Form* action
    /// below needs a valid antiforgery token in the request.
    /// </summary>
    [AutoValidateAntiforgeryToken]
    public class ProjectController : Controller
    {
        /// <summary>
        /// One context per controller instance; all queries, inserts, removals and transactions in
        /// the actions run on it, so entities tracked earlier in a request are saved by any later
        /// SaveChanges in the same request.
        /// </summary>
        BalancerDbContext balancerDbContext;
        /// <summary>
        /// Generates the job executions for a single repository and day; used by FormAddRepository
        /// and FormStartProject when the repository type's Strategy is "JobExeStrategyByDay".
        /// </summary>
        JobExeStrategyByDay jobExeStrategyByDay;
        /// <summary>
        /// Handed to RdfGraphController together with the db context when a project or repository
        /// is also deleted from the triple store.
        /// </summary>
        private IStorageFactory storageFactory;

        /// <summary>
        /// All three dependencies arrive through constructor injection and are only stored here.
        /// </summary>
        public ProjectController(BalancerDbContext balancerDbContext, JobExeStrategyByDay jobExeStrategyByDay, IStorageFactory storageFactory) 
        {
            this.balancerDbContext = balancerDbContext;
            this.jobExeStrategyByDay = jobExeStrategyByDay;
            this.storageFactory = storageFactory;
        }

        /// <summary>
        /// Zobrazi se na adrese /project/ManageProjects a zobrazuje 
        /// proj s jeho id, nazvem a poctem jeho pracovnich jobu dohromady
        /// a dokoncenymi.
        /// </summary>
        /// <returns></returns>
        public IActionResult ManageProjects()
        {
            // ProjectState is included so the view can show each project's state alongside its
            // name and id.
            List<Project> projects = balancerDbContext.Project
            .Include(r => r.ProjectState)
            .ToList();
                

            // Maps each project to its job progress text, for example a project with 10 job
            // executions of which 3 have a FinishedAt value gets "3 / 10".
            Dictionary<Project, string> dic = new Dictionary<Project, string>();

            foreach (Project project in projects)
            {
                // Two count queries run per project, one for all job executions of the project's
                // repositories and one for those with FinishedAt set, so the number of queries
                // grows with the number of projects.
                int numberOfJobExecutions = balancerDbContext.JobExecution
                .Include(r => r.Repository).Where(d => d.Repository.ProjectId == project.ProjectId).Count();

                int numberOfFinishedJobExecutions = balancerDbContext.JobExecution
                .Include(r => r.Repository).Where(d => d.Repository.ProjectId == project.ProjectId).Where(f => f.FinishedAt != null).Count();

                dic.Add(project, numberOfFinishedJobExecutions + " / " + numberOfJobExecutions);
            }

            // Shows a message left by the previous Form* action once and then removes it, so a
            // reload of the page no longer shows it.
            byte[] pomValue = null;
            if(HttpContext.Session.TryGetValue("Message", out pomValue))
            {
                ViewData["Message"] = System.Text.Encoding.ASCII.GetString(pomValue);
                HttpContext.Session.Remove("Message");
            }
   
            return View(dic);
        }

        public IActionResult AddProject()
        { 
            // The same one-time read of the session message as in ManageProjects; this page has no
            // model.
            byte[] pomValue = null;
            if (HttpContext.Session.TryGetValue("Message", out pomValue))
            {
                ViewData["Message"] = System.Text.Encoding.ASCII.GetString(pomValue);
                HttpContext.Session.Remove("Message");
            }
            return View();
        }

        public IActionResult RenameProject(int projectId)
        {
            // An unknown id returns to ManageProjects without a session message; MessageDetail
            // carries the current name for the view.
            Project project = balancerDbContext.Project.SingleOrDefault(r => r.ProjectId == projectId);
            if (project != null)
            {
                ViewData["MessageDetail"] = project.Name;
                return View(project);
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        public IActionResult ManageRepositories(int projectId)
        {
            // Entry point for adding repositories to a project: the project id saved to the
            // session here is the one FormAddRepository later reads, so that form needs this page
            // to have been opened first in the same session.
            Project project = balancerDbContext.Project.SingleOrDefault(c => c.ProjectId == projectId);

            if (project != null)
            {
                ViewData["MessageDetail"] = project.Name;
                // The id is stored as its decimal text in ASCII bytes, for example 12 becomes
                // "12", which FormAddRepository parses back with int.Parse.
                HttpContext.Session.Set("ProjectController_ProjectId", System.Text.Encoding.ASCII.GetBytes(projectId + ""));
                // All repository versions are loaded, not only those already used by the project,
                // so the view can offer any version for a new repository.
                List<RepositoryVersion> repositoryVersions = balancerDbContext.RepositoryVersion.ToList<RepositoryVersion>();

                List<Repository> repositories = balancerDbContext.Repository.Include(r => r.RepositoryVersion).Where(c => c.ProjectId == projectId).ToList();
                // The model is a dictionary with exactly one entry: its key maps each repository
                // of the project to its "finished / total" job text, and its value is the full
                // list of repository versions.
                Dictionary<Dictionary<Repository, string>, List<RepositoryVersion>> dic = new Dictionary<Dictionary<Repository, string>, List<RepositoryVersion>>();

                Dictionary<Repository, string> dic2 = new Dictionary<Repository, string>();
                foreach (Repository repository in repositories)
                {
                    // Counts are taken per repository here, unlike ManageProjects which counts per
                    // project through the repository's ProjectId.
                    int numberOfJobExecutions = balancerDbContext.JobExecution.Where(d => d.RepositoryId == repository.RepositoryId).Count();
                    int numberOfFinishedJobExecutions = balancerDbContext.JobExecution.Where(d => d.RepositoryId == repository.RepositoryId).Where(f => f.FinishedAt != null).Count();

                    dic2.Add(repository, numberOfFinishedJobExecutions + " / " + numberOfJobExecutions);
                }

                dic.Add(dic2, repositoryVersions);

                byte[] pomValue = null;
                if (HttpContext.Session.TryGetValue("Message", out pomValue))
                {
                    ViewData["Message"] = System.Text.Encoding.ASCII.GetString(pomValue);
                    HttpContext.Session.Remove("Message");
                }

                return View(dic);
            }
            // Reached only when no project has this id; the message is shown by ManageProjects
            // after the redirect.
            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project don't exist."));
            return RedirectToAction("ManageProjects", "Project");
        }

        public IActionResult AddRepository(int repositoryVersionId)
        {
            // Selecting a repository version stores its id in the session for FormAddRepository
            // and lists that version's config items with their types.
            RepositoryVersion repositoryVersion = balancerDbContext.RepositoryVersion.SingleOrDefault(c => c.RepositoryVersionId == repositoryVersionId);

            if (repositoryVersion != null)
            {
                ViewData["MessageDetail"] = repositoryVersion.Name;
                // Overwrites any version id left by an earlier visit; FormAddRepository removes
                // the key once it reads it.
                HttpContext.Session.Set("ProjectController_RepositoryVersionId", System.Text.Encoding.ASCII.GetBytes(repositoryVersionId + ""));
                // ConfigItemType is included so the view has each item's data type;
                // FormAddRepository checks submitted values against that type's DataType.
                List<ConfigItem> configItems = balancerDbContext.ConfigItem
                    .Include(i => i.RepositoryVersion)
                    .Include(k => k.ConfigItemType)
                    .Where(c => c.RepositoryVersionId == repositoryVersionId).ToList();

                byte[] pomValue = null;
                if (HttpContext.Session.TryGetValue("Message", out pomValue))
                {
                    ViewData["Message"] = System.Text.Encoding.ASCII.GetString(pomValue);
                    HttpContext.Session.Remove("Message");
                }

                return View(configItems);
            }
            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Select valid repositoryVersion"));
            return RedirectToAction("ManageProjects", "Project");
        }

        public IActionResult UpdateRepository(int repositoryId)
        {
            // Selecting a repository stores its id in the session for FormUpdateRepository and
            // lists the repository's current config values.
            Repository repository = balancerDbContext.Repository.SingleOrDefault(c => c.RepositoryId == repositoryId);
            if (repository != null)
            {
                HttpContext.Session.Set("ProjectController_RepositoryId", System.Text.Encoding.ASCII.GetBytes(repositoryId + ""));

                ViewData["MessageDetail"] = repository.Name;
                // ConfigItem and its ConfigItemType are loaded with each value so the edit form
                // has both the item and the type it must convert to.
                List<ConfigValue> configValues = balancerDbContext.ConfigValue.Include(i => i.Repository).Include(k => k.ConfigItem.ConfigItemType).Where(c => c.RepositoryId == repositoryId).ToList();

                byte[] pomValue = null;
                if (HttpContext.Session.TryGetValue("Message", out pomValue))
                {
                    ViewData["Message"] = System.Text.Encoding.ASCII.GetString(pomValue);
                    HttpContext.Session.Remove("Message");
                }

                // Single-entry dictionary pairing the repository with its config values, so the
                // view gets both in one model.
                Dictionary<Repository, List<ConfigValue>> dic = new Dictionary<Repository, List<ConfigValue>>();
                dic.Add(repository, configValues);
                return View(dic);
            }
            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Select valid repository"));
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro vytvoreni noveho repozitare u daneho projektu.
        /// Ostatni config items jsou vlozeny
        /// do configValue tabulky s odpovidajicim repozitarem.
        /// </summary>
        [HttpPost]
        public ActionResult FormAddRepository(string repositoryName, int maxIntervalSize, int intervalStep)
        {
            // Sizes below 5 are raised to 5 and sizes of 51 or more are rejected, for example 3
            // becomes 5 and is accepted, while 60 skips to the error message at the end.
            if(maxIntervalSize < 5)
            {
                maxIntervalSize = 5;
            }
           
            if(maxIntervalSize < 51)
            {

                Dictionary<int, string> dic = new Dictionary<int, string>();

                // Every form key except the three named fields and keys starting with "_" is read
                // as a ConfigItemId with its submitted text as the value.
                foreach(string key in HttpContext.Request.Form.Keys)
                {
                    // Name is not configValue, it is repositoryName.
                    if(!key.Equals("repositoryName") && !key.Equals("maxIntervalSize") && !key.Equals("intervalStep") && !key.StartsWith("_"))
                    {
                        try
                        {
                            int configItemId;
                            // The parse result is not checked, so a key that is not a number
                            // becomes id 0; a second such key, or any repeated id, makes Add throw
                            // ArgumentException, which is caught and skipped, so only the first
                            // value for an id is kept.
                            Int32.TryParse(key, out configItemId);
                            dic.Add(configItemId, HttpContext.Request.Form[key]);
                        }
                        catch (System.ArgumentException)
                        {
                        }
                    }
                }

                // Both ids default to 0, and the insert below runs only when both were found in
                // the session, so a post without ManageRepositories and AddRepository having been
                // opened first ends at the final error message.
                int projectId = 0;

                int repositoryVersionId = 0;
                byte[] pomValue = null;

                if (HttpContext.Session.TryGetValue("ProjectController_RepositoryVersionId", out pomValue))
                {
                    // Each session id is removed once read, so posting the form a second time
                    // without reopening the pages finds no ids.
                    repositoryVersionId = int.Parse(System.Text.Encoding.ASCII.GetString(pomValue));
                    HttpContext.Session.Remove("ProjectController_RepositoryVersionId");
                }

                if (HttpContext.Session.TryGetValue("ProjectController_ProjectId", out pomValue))
                {
                    projectId = int.Parse(System.Text.Encoding.ASCII.GetString(pomValue));
                    HttpContext.Session.Remove("ProjectController_ProjectId");
                }

                if (projectId > 0 && repositoryVersionId > 0)
                {
                    // Counted before the new repository exists and outside the transaction; a
                    // non-zero count means the project already has job executions, and the new
                    // repository then gets its own below.
                    int numberOfJobExecutions = balancerDbContext.JobExecution
                       .Include(r => r.Repository).AsNoTracking().Where(r => r.Repository.ProjectId == projectId).Count();

                    using (var transaction = balancerDbContext.Database.BeginTransaction())
                    {

                        try
                        {
                            Repository repo = new Repository();
                            repo.ProjectId = projectId;
                            repo.RepositoryVersionId = repositoryVersionId;
                            repo.Name = repositoryName;
                            repo.MaxIntervalSize = maxIntervalSize;
                            // The step is kept only when it is below the maximum, otherwise 3 is
                            // used, for example maximum 10 with step 12 stores 3, and maximum 10
                            // with step 4 stores 4.
                            repo.IntervalStep = (intervalStep < maxIntervalSize) ? intervalStep : 3;
                            balancerDbContext.Repository.Add(repo);
                            // Saved on its own first so that repo.RepositoryId holds the key
                            // assigned on insert before the config values that refer to it are
                            // created.
                            balancerDbContext.SaveChanges();

                            foreach (int key in dic.Keys)
                            {
                                // A key with no matching ConfigItem leaves this list empty, and
                                // First then throws, which ends in the general catch below.
                                List<ConfigItem> configItem = balancerDbContext.ConfigItem.Include(c => c.ConfigItemType).Where(c => c.ConfigItemId == key).ToList();

                                // The converted value is not kept: the call only throws when the
                                // submitted text cannot be converted to the type named by the
                                // item's DataType, stopping the whole insert through the catch
                                // blocks.
                                Convert.ChangeType(dic[key], Type.GetType(configItem.First().ConfigItemType.DataType));

                                ConfigValue cv = new ConfigValue();
                                cv.ConfigItemId = key;
                                cv.RepositoryId = repo.RepositoryId;
                                // The value is stored as the submitted text, not as the converted
                                // object.
                                cv.Value = dic[key];
                                balancerDbContext.ConfigValue.Add(cv);
                                balancerDbContext.SaveChanges();
                            }

                            // If there are some repositories already in this project,
                            // we must create jobExecutions for this newly created repository.
                            if (numberOfJobExecutions > 0)
                            {
                                // Reloaded without tracking to get RepositoryVersion and
                                // RepositoryType, which decide whether the day strategy applies.
                                Repository rep = balancerDbContext.Repository
                                .Include(r => r.RepositoryVersion)
                                    .ThenInclude(c => c.RepositoryType)
                                .AsNoTracking().SingleOrDefault(r => r.RepositoryId == repo.RepositoryId);

                                List<JobExecution> jobsEx = new List<JobExecution>();

                                // Only repositories whose type's Strategy, trimmed, equals
                                // "JobExeStrategyByDay" get job executions; any other strategy
                                // leaves jobsEx empty and AddRange adds nothing.
                                if (rep.RepositoryVersion.RepositoryType.Strategy.Trim().Equals("JobExeStrategyByDay"))
                                {
                                    DateTime start = new DateTime(2008, 9, 16);
                                    DateTime stop = DateTime.Today;
                                    // One CreateJobExeForDay call per calendar day from a fixed
                                    // start date up to and including today, for example a span of
                                    // three days gives three calls.
                                    for (DateTime day = start; day <= stop; day = day.AddDays(1))
                                    {
                                        jobsEx.AddRange(jobExeStrategyByDay.CreateJobExeForDay(rep, day));
                                    }
                                }
                                balancerDbContext.JobExecution.AddRange(jobsEx);
                                balancerDbContext.SaveChanges();
                            }
                            // Commit makes the repository, its config values and its job
                            // executions visible together; the message is set only after this
                            // succeeds.
                            transaction.Commit();
                            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository was added"));
                            return RedirectToAction("ManageProjects", "Project");
                        }
                        catch (Microsoft.EntityFrameworkCore.DbUpdateException e)
                        {
                            // A database error rolls back the repository and everything inserted
                            // after it in this transaction.
                            transaction.Rollback();
                            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Request failed - " + e.Message));
                            return RedirectToAction("ManageProjects", "Project");
                        }
                        catch (Exception e)
                        {
                            // Other failures, such as a value that does not convert, a missing
                            // config item or an unknown type name, land here and are reported
                            // through the session message.
                            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Request failed - " + e.Message));
                            return RedirectToAction("ManageProjects", "Project");
                        }
                    }
                }
            }
            // Reached when maxIntervalSize is 51 or more, or when either session id was missing.
            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository interval must be lower than 51. And name must be unique."));
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro zmenu dat u repozitare u daneho projektu.
        /// Tyto data jsou trstvany jako configItemValues tohoto repozitare.
        /// </summary>
        [HttpPost]
        public ActionResult FormUpdateRepository(string newRepositoryName, int maxIntervalSize, int intervalStep)
        {
            // Same interval rule as FormAddRepository: below 5 becomes 5, and 51 or more is
            // rejected.
            if(maxIntervalSize < 5)
            {
                maxIntervalSize = 5;
            }
            
            if(maxIntervalSize < 51)
            {
                Dictionary<int, string> dic = new Dictionary<int, string>();

                // Same key filter as FormAddRepository, except that the name field is
                // newRepositoryName; here the numeric keys are used as ConfigValueIds, not
                // ConfigItemIds.
                foreach (string key in HttpContext.Request.Form.Keys)
                {
                    // Name is not configValue, it is repositoryName.
                    if(!key.Equals("newRepositoryName") && !key.Equals("maxIntervalSize") && !key.Equals("intervalStep") && !key.StartsWith("_"))
                    {
                        try
                        {
                            int configItemId;
                            Int32.TryParse(key, out configItemId);
                            dic.Add(configItemId, HttpContext.Request.Form[key]);
                        }
                        catch (System.ArgumentException)
                        {
                        }
                    }
                }

                // The id comes only from the session key set by UpdateRepository and is removed
                // once read, so a missing key ends at the final error message.
                int repositoryId = 0;
                byte[] pomValue = null;
                if (HttpContext.Session.TryGetValue("ProjectController_RepositoryId", out pomValue))
                {
                    repositoryId = int.Parse(System.Text.Encoding.ASCII.GetString(pomValue));
                    HttpContext.Session.Remove("ProjectController_RepositoryId");
                }

                if (repositoryId > 0)
                {
                    // Loaded without tracking just to find the repository's ProjectId; First
                    // throws if the id no longer exists, and that exception is not caught here.
                    List<Repository> repositories = balancerDbContext.Repository
                    .Include(r => r.Project).Where(r => r.RepositoryId == repositoryId).AsNoTracking().ToList<Repository>();

                    int projectId = repositories.First().ProjectId;
                    // Counts every job execution of the whole project, not only of this
                    // repository; all rows are loaded before counting.
                    int numberOfJobExecutions = balancerDbContext.JobExecution
                       .Include(r => r.Repository.Project).AsNoTracking().Where(r => r.Repository.ProjectId == projectId).ToList().Count;

                    // Only if there are no jobExecutions is allowed to update project.
                    if (numberOfJobExecutions <= 0)
                    {
                        using (var transaction = balancerDbContext.Database.BeginTransaction())
                        {
                            try
                            {
                                // Loaded again with tracking so that the property changes below
                                // are written by SaveChanges.
                                Repository repository = balancerDbContext.Repository.SingleOrDefault(c => c.RepositoryId == repositoryId);
                                if (repository != null)
                                {
                                    repository.Name = newRepositoryName;
                                    repository.MaxIntervalSize = maxIntervalSize;
                                    // The step is kept only when below the maximum, otherwise 3,
                                    // as in FormAddRepository.
                                    repository.IntervalStep = (intervalStep < maxIntervalSize) ? intervalStep : 3;
                                    balancerDbContext.SaveChanges();

                                    foreach (int key in dic.Keys)
                                    {
                                        // The value must belong to this repository as well as
                                        // match the key; if it does not, the list is empty and
                                        // First throws into the general catch.
                                        List<ConfigValue> configValue = balancerDbContext.ConfigValue.Include(c => c.ConfigItem.ConfigItemType).Where(c => c.ConfigValueId == key && c.RepositoryId == repositoryId).ToList();
                                        // The converted result is discarded; the call only checks
                                        // that the text converts to the item's DataType before the
                                        // text is stored.
                                        Convert.ChangeType(dic[key], Type.GetType(configValue.First().ConfigItem.ConfigItemType.DataType));
                                        configValue.First().Value = dic[key];
                                        balancerDbContext.SaveChanges();
                                    }

                                    // If the repository was not found the using block ends without
                                    // Commit, and the action falls through to the final error
                                    // message.
                                    transaction.Commit();
                                    HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository was updated"));
                                    return RedirectToAction("ManageProjects", "Project");
                                }
                            }
                            catch (Microsoft.EntityFrameworkCore.DbUpdateException e)
                            {
                                // A database error rolls back the name, interval and value changes
                                // made so far in this transaction.
                                transaction.Rollback();
                                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Request failed - " + e.Message));
                                return RedirectToAction("ManageProjects", "Project");
                            }
                            catch (Exception e)
                            {
                                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Request failed - " + e.Message));
                                return RedirectToAction("ManageProjects", "Project");
                            }
                        }
                    }
                    else
                    {
                        HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository cant be updated because, project's repositories already have some jobExecutions."));
                        return RedirectToAction("ManageProjects", "Project");
                    }
                }
            }
            HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository interval must be lower than 51. And name must be unique."));
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro prejmenovani daneho projektu.
        /// </summary>
        [HttpPost]
        public ActionResult FormRenameProject(string newProjectName, int projectId)
        {
            // An unknown id only sets the "Select valid project" message; a failing save, such as
            // one rejected by the database, is reported instead of thrown.
            Project project = balancerDbContext.Project.SingleOrDefault(b => b.ProjectId == projectId);
            if (project != null)
            {
                project.Name = newProjectName;
                string messageSession;
                try
                {
                    balancerDbContext.SaveChanges();
                    messageSession = "Project renaming done";
                }
                catch (DbUpdateException e)
                {
                    messageSession = "Renaming failed " + e.Message;
                }

                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes(messageSession));
            }
            else
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Select valid project"));
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro pridani daneho projektu.
        /// </summary>
        [HttpPost]
        public ActionResult FormAddProject(string projectName)
        {
            // New projects always start with ProjectStateId 1, which is one of the two states
            // FormStartProject accepts.
            Project project = new Project();
            project.Name = projectName;
            project.ProjectStateId = 1;

            balancerDbContext.Add(project);
            try
            {
                balancerDbContext.SaveChanges();
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project was added"));
            }
            catch (DbUpdateException e)
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Request failed - " + e.Message));
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro smazani daneho projektu.
        /// </summary>
        [HttpPost]
        public ActionResult FormRemoveProject(int projectId)
        {
            // Deletes by key without loading the row: the stub carries only the id, and EF issues
            // a delete for it on SaveChanges; if no row is deleted, EF raises a
            // DbUpdateConcurrencyException, which is a DbUpdateException and so is caught below.
            Project project = new Project();
            project.ProjectId = projectId;

            balancerDbContext.Remove(project);
            try
            {
                balancerDbContext.SaveChanges();
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Projet was deleted"));
            }
            catch (DbUpdateException e)
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Deleting failed -" + e.Message));
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Maze projekt z databaze a jeho metadata z Jena FusekiServeru.
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult FormRemoveProjectWithJenna(int projectId)
        {
            // Only DbUpdateException is caught, so an exception from the triple-store call or any
            // other error propagates out of the action.
            try
            {
                Project project = balancerDbContext.Project.FirstOrDefault(p => p.ProjectId == projectId);
                if (project == null)
                {
                    HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Select valid project"));
                    return RedirectToAction("ManageProjects", "Project");
                }

                // The project is removed from the triple store before the database delete, so a
                // failing SaveChanges is reported after the triple-store call has already run.
                new RdfGraphController(storageFactory, balancerDbContext).DeleteProjectFromJena(project);

                balancerDbContext.Remove(project);
                balancerDbContext.SaveChanges();
               
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Projet was deleted"));
            }
            catch (DbUpdateException e)
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Deleting failed -" + e.Message));
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro smazani daneho repozitare.
        /// </summary>
        [HttpPost]
        public ActionResult FormRemoveRepository(int repositoryId)
        {
            // The repository is loaded first so its ProjectId is known after the delete.
            Repository repository = balancerDbContext.Repository.SingleOrDefault(b => b.RepositoryId == repositoryId);
            if (repository == null)
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Select valid repository"));
                return RedirectToAction("ManageProjects", "Project");
            }
            int projectId = repository.ProjectId;


            // After the delete, a project left with no repositories is set to ProjectStateId 4,
            // the same state FormEndProject sets when it reports a project closed, and the message
            // is replaced to say so.
            balancerDbContext.Remove(repository);
            try
            {
                balancerDbContext.SaveChanges();
                int numberOfRepositories = balancerDbContext.Repository.Where(c => c.ProjectId == projectId).Count();
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository was deleted."));
                if (numberOfRepositories == 0)
                {
                    // The project is looked up again and tracked, so this second SaveChanges
                    // writes only the state change.
                    balancerDbContext.Project.SingleOrDefault(b => b.ProjectId == projectId).ProjectStateId = 4;
                    balancerDbContext.SaveChanges();
                    HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository was deleted. Project was closed."));
                }
            }
            catch (DbUpdateException e)
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Deleting failed - " + e.Message));
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Maze repozitar z databaze a jeho data z jeny
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult FormRemoveRepositoryWithJenna(int repositoryId)
        {
            Repository repository = balancerDbContext.Repository.SingleOrDefault(b => b.RepositoryId == repositoryId);
            if (repository == null)
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Select valid repository"));
                return RedirectToAction("ManageProjects", "Project");
            }
            int projectId = repository.ProjectId;

            // Unlike FormRemoveProjectWithJenna, the database delete is saved first and the
            // removed, still in-memory repository is then passed to the triple-store deletion.
            balancerDbContext.Remove(repository);
            try
            {
                balancerDbContext.SaveChanges();
              

                // Exceptions from this call other than DbUpdateException are not caught, although
                // the database delete has already been saved.
                new RdfGraphController(storageFactory, balancerDbContext).DeleteRepositoryFromJena(repository);

                int numberOfRepositories = balancerDbContext.Repository.Where(c => c.ProjectId == projectId).Count();
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository was deleted."));
                if (numberOfRepositories == 0)
                {
                    balancerDbContext.Project.SingleOrDefault(b => b.ProjectId == projectId).ProjectStateId = 4;
                    balancerDbContext.SaveChanges();
                    HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Repository was deleted. Project was closed."));
                }
            }
            catch (DbUpdateException e)
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Deleting failed - " + e.Message));
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro nastartovani daneho projektu.
        /// </summary>
        [HttpPost]
        public ActionResult FormStartProject(int projectId)
        {
            // The state change and the generated job executions run in one transaction, so a
            // failure in either is rolled back together.
            using (var transaction = balancerDbContext.Database.BeginTransaction())
            {
                try
                {
                    List<Repository> repositories = balancerDbContext.Repository.Include(i => i.RepositoryVersion).ThenInclude(c => c.RepositoryType).Where(r => r.ProjectId == projectId).ToList();

                    // A project without repositories cannot be started; the check also runs before
                    // the project itself is looked up.
                    if (repositories.Count > 0)
                    {
                        Project project = balancerDbContext.Project.Include(c => c.ProjectState).SingleOrDefault(c => c.ProjectId == projectId);
                        if (project != null)
                        {
                            // Only projects in state 1, the state of a new project, or 4, the
                            // state set when closing, can be started; they move to state 2, which
                            // FormEndProject requires.
                            if (project.ProjectState.ProjectStateId == 1 || project.ProjectState.ProjectStateId == 4)
                            {
                                project.ProjectStateId = 2;
                                balancerDbContext.SaveChanges();

                                // Counted after the state change; job executions are generated
                                // only on the first start, while a restarted project that already
                                // has executions keeps them and gets no new ones.
                                int numberOfJobExecutions = balancerDbContext.JobExecution.Include(r => r.Repository).AsNoTracking().Where(r => r.Repository.ProjectId == projectId).Count();

                                if (numberOfJobExecutions <= 0)
                                {

                                    List<JobExecution> jobsEx = new List<JobExecution>();

                                    // Each repository with the "JobExeStrategyByDay" strategy gets
                                    // one CreateJobExeForDay call per day from the fixed start
                                    // date through today; repositories with other strategies add
                                    // nothing.
                                    foreach (Repository rep in repositories)
                                    {
                                        if (rep.RepositoryVersion.RepositoryType.Strategy.Trim().Equals("JobExeStrategyByDay"))
                                        {
                                            DateTime start = new DateTime(2008, 9, 16);
                                            DateTime stop = DateTime.Today;
                                            for (DateTime day = start; day <= stop; day = day.AddDays(1))
                                            {
                                                jobsEx.AddRange(jobExeStrategyByDay.CreateJobExeForDay(rep, day));
                                            }
                                        }
                                    }
                                    balancerDbContext.JobExecution.AddRange(jobsEx);
                                    balancerDbContext.SaveChanges();
                                }
                                // Commit is reached only on this path; the other branches leave
                                // the using block without committing, which ends the transaction
                                // with nothing committed.
                                transaction.Commit();
                                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project was started"));
                                return RedirectToAction("ManageProjects", "Project");
                            }
                        }
                        // Reached for an unknown project id or a project in any state other than 1
                        // or 4.
                        HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project cant be started"));
                    }
                    else
                    {
                        HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project dont have repositories"));
                    }
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Request failed - " + e.Message));
                }
            }
            return RedirectToAction("ManageProjects", "Project");
        }

        /// <summary>
        /// Slouzi k predani dat z formulare pro ukonceni daneho projektu.
        /// </summary>
        [HttpPost]
        public ActionResult FormEndProject(int projectId)
        {
            // All repositories of the project are loaded just to test that at least one exists.
            if (balancerDbContext.Repository.Where(r => r.ProjectId == projectId).ToList().Count > 0)
            {
                Project project = balancerDbContext.Project.Include(c => c.ProjectState).SingleOrDefault(c => c.ProjectId == projectId);
                // Only a project in state 2, the state set by FormStartProject, can be ended, and
                // it moves to state 4, from which FormStartProject can start it again; no
                // transaction is used and a failing save is not caught here.
                if (project != null && project.ProjectState.ProjectStateId == 2)
                {
                    project.ProjectStateId = 4;
                    balancerDbContext.SaveChanges();
                    HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project was closed"));
                }
                else
                {
                    HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project cant be closed"));
                }
            }
            else
            {
                HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Project dont have repositories"));
            }
            return RedirectToAction("ManageProjects", "Project");
        }
    }
}
