/*
 * Serves the worker clients of a job balancer over HTTP. Clients register or refresh themselves,
 * ask for the next free job of a project, report finished or partial work, download the current
 * executable zip for a repository type and upload crash logs. Jobs, clients and limits live in the
 * injected BalancerDbContext. Executable zips sit under a JobExecutables folder beside the working
 * directory, and crash logs sit under the content root. A job goes from unassigned to claimed in
 * FindJob and to finished in FinishJob. FinishJob can also store a time limit that makes FindJob
 * skip that repository type for the reporting client.
 */
using System;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Tracks.Web.Balancer.Lib.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using Tracks.Shared.Lib;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Tracks.Web.Balancer.Lib.Strategies;
using System.Globalization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Tracks.Web.Balancer.Lib.Controllers
{
    /// <summary>
    /// FormatFilter works with the optional {format?} route segments, so a suffix such as ".json"
    /// picks the response formatter.
    /// </summary>
    [FormatFilter]
    [Route("api/balancer/[controller]")]
    public class ClientController : Controller
    {
        /// <summary>
        /// Injected per request. Update and Add only mark entities; nothing reaches the database
        /// until SaveChanges.
        /// </summary>
        private readonly BalancerDbContext balancerDbContext;
        private readonly IHostingEnvironment hostingEnvironment;
        private readonly ILogger<ClientController> logger;

        public ClientController(BalancerDbContext balancerDbContext, IHostingEnvironment hostingEnvironment,
            ILogger<ClientController> logger)
        {
            this.balancerDbContext = balancerDbContext;
            this.hostingEnvironment = hostingEnvironment;
            this.logger = logger;
        }


        [HttpGet]
        [HttpGet(".{format?}")]
        public void avalaibleClient()
        {
            var remoteIp = Request.HttpContext.Connection.RemoteIpAddress.MapToIPv4().ToString();
        }

        [HttpGet]
        [HttpGet("{repositoryType}.{format?}")]
        public void giveMyJob(String repositoryType)
        {
        }


        /*
         VRACI: 
         -1 kdyz uz klient existuje
         0 kdyz se uspesne updatoval
         id vytoreneho klienta kdyz se novy klient zaregistrova
             
         */
        [HttpPost]
        [Route("UpdateClient")]
        public int UpdateClient([FromBody] Client client)
        {
            // The posted name is kept here because `client` is reassigned to the stored entity
            // below, and the posted name must overwrite the stored one.
            var name = client.Name;

            try
            {
                // First throws InvalidOperationException when no row has this id, which sends
                // control to the catch, where the request is treated as a possible registration.
                client = balancerDbContext.Client.First(c => c.ClientId == client.ClientId);
                client.LastActive = System.DateTime.Now;
                client.Name = name;
                if (client.LastIP.Equals(""))
                {
                    var ip = Request.HttpContext.Connection.RemoteIpAddress;
                    client.LastIP = ip.MapToIPv4().ToString();
                }

                balancerDbContext.Update(client);
                balancerDbContext.SaveChanges();
            }
            catch
            {
                // If the lookup threw, `client` is still the posted object, so ClientId 0 means a
                // new registration. An unknown nonzero id returns -1. A failure after a successful
                // lookup also returns -1, because `client` then holds the stored entity.
                if (client.ClientId == 0)
                {
                    try
                    {
                        client.LastActive = System.DateTime.Now;
                        if (client.LastIP.Equals(""))
                        {
                            var ip = Request.HttpContext.Connection.RemoteIpAddress;
                            client.LastIP = ip.MapToIPv4().ToString();
                        }
                        // On SaveChanges, EF Core writes the generated key back into
                        // client.ClientId. The query below reads the row by that key, so a posted
                        // id of 0 that gets stored as 17 returns 17.
                        this.balancerDbContext.Add(client);
                        this.balancerDbContext.SaveChanges();
                    }
                    catch (DbUpdateException ex)
                    {
                        Request.HttpContext.Session.Set("Message", System.Text.Encoding.ASCII.GetBytes("Request failed"));
                        return -1;
                    }

                    return balancerDbContext.Client.Single(c => c.ClientId == client.ClientId).ClientId;
                }

                return -1;
            }
            return 0;
        }

        [HttpPost]
        [Route("getStatus")]
        public string getStatus([FromBody] System.DateTime lastActive)
        {
            // Uses a strict 15-minute threshold. With lastActive at 10:00, a call at 10:16 gives
            // 16 > 15 and returns Offline, while exactly 10:15 still returns Online.
            if(System.DateTime.Now.Subtract(lastActive).TotalMinutes > 15)
            {
                return "Offline";
            }else
            {
                return "Online";
            }
        }

        [HttpPost]
        [Route("FindJob")]
        public JobExecutionSender FindJob([FromBody] Dictionary<string, int> parameters)
        {
            // A missing key leaves the value at 0, because TryGetValue outputs the default when
            // the key is absent.
            int clientId;
            int projectId;

            parameters.TryGetValue("actualClientID", out clientId);
            parameters.TryGetValue("projectID", out projectId);

            try
            {
                var client = balancerDbContext.Client.Include(x => x.ClientRepoTypeLimits).First(c => c.ClientId == clientId);
                var repositoryTypeDenied = new List<int>();
                // Now is read once, so every limit is judged against the same instant. A limit is
                // active while LimitUntil is now or later. For example, a limit until 12:00
                // checked at 11:30 denies that repository type, and the check at 12:01 lets it
                // through. The Contains check keeps each type id once.
                var rtdComparer = System.DateTime.Now;
                for (var i = 0; i < client.ClientRepoTypeLimits.Count; i++)
                {
                    if (System.DateTime.Compare(client.ClientRepoTypeLimits[i].LimitUntil, rtdComparer) >= 0 && !repositoryTypeDenied.Contains(client.ClientRepoTypeLimits[i].RepositoryTypeId))
                    {
                        repositoryTypeDenied.Add(client.ClientRepoTypeLimits[i].RepositoryTypeId);
                    }
                }

                List<JobExecution> first = null;
                JobExecution item;

                // The first pass only considers jobs whose project has state id 2 and whose
                // repository type strategy is "JobExeStrategyByDay". Such jobs are therefore
                // handed out before jobs of any other strategy. The query is deferred until
                // ToList.
                var firstRun = balancerDbContext.JobExecution.Include(c => c.JobExecutable).Include(r => r.Repository).ThenInclude(t => t.Project).Where(o => o.Repository.Project.ProjectStateId == 2).Include(r => r.Repository).ThenInclude(w => w.RepositoryVersion).ThenInclude(q => q.RepositoryType).Where(q => q.Repository.RepositoryVersion.RepositoryType.Strategy.Equals("JobExeStrategyByDay"));

                // Keeps jobs that are not started, not assigned, belong to the requested project
                // and are of a type not denied. Take(1) has no OrderBy, so the database decides
                // which matching row comes back.
                first = firstRun.Where(q => q.StartedAt == null)
                    .Where(w => w.ClientId == null)
                    .Where(p => p.Repository.ProjectId == projectId)
                    .Where(x => !repositoryTypeDenied.Contains(x.Repository.RepositoryVersion.RepositoryTypeId))
                    .Take(1).ToList();

                if (first == null || first.Count == 0)
                {
                    // The second pass repeats the same filters with the strategy test negated. It
                    // runs only when the first pass found nothing.
                    var secondRun = balancerDbContext.JobExecution.Include(c => c.JobExecutable).Include(r => r.Repository).ThenInclude(t => t.Project).Where(o => o.Repository.Project.ProjectStateId == 2).Include(r => r.Repository).ThenInclude(w => w.RepositoryVersion).ThenInclude(q => q.RepositoryType).Where(q => !q.Repository.RepositoryVersion.RepositoryType.Strategy.Equals("JobExeStrategyByDay"));

                    first = secondRun.Where(q => q.StartedAt == null)
                    .Where(w => w.ClientId == null)
                    .Where(p => p.Repository.ProjectId == projectId)
                    .Where(x => !repositoryTypeDenied.Contains(x.Repository.RepositoryVersion.RepositoryTypeId))
                    .Take(1).ToList();
                }

                // Returning null means no job is free. ASP.NET Core sends a null object result as
                // 204 No Content by default.
                if (first == null || first.Count == 0) {
                    return null;
                }
                else
                {
                    item = first.First();
                    // Setting ClientId and StartedAt and saving claims the job. Later calls filter
                    // on both being null, so they will not return this job again.
                    item.ClientId = clientId;
                    item.StartedAt = DateTime.Now;
                    balancerDbContext.Update(item);
                    balancerDbContext.SaveChanges();
                    // ForDate is added as a one-element list so it has the same shape as the
                    // config entries.
                    var configValues = AddConfigItems(item);
                    var forDate = new List<object>();
                    forDate.Add(item.ForDate);
                    configValues.Add("ForDate", forDate);

                    var jobExecutionSender = new JobExecutionSender(configValues, item.JobExecutionId, item.IntervalFrom, item.IntervalTo, item.JobExecutable.JobExecutableVersion, item.Repository.RepositoryVersion.RepositoryType.Name, item.Repository.Project.Name, item.Repository.IntervalStep);
                    return jobExecutionSender;
                }
            }catch (InvalidOperationException ex)
            {
               
            }
            catch (Exception e)
            {
                throw;
            }
            // Reached only through the InvalidOperationException handler. That happens, for
            // example, when First finds no client with the given id, and the caller then gets null
            // just as if no job were free.
            return null;
        }

        [Route("AddConfigItems")]
        public Dictionary<string, List<object>> AddConfigItems(JobExecution jobExec)
        {

            // Loads the repository's config values together with their item and item type, and
            // replaces the navigation collection with them.
            jobExec.Repository.ConfigValues = balancerDbContext.ConfigValue.Include(r => r.ConfigItem).ThenInclude(y => y.ConfigItemType).Where(c => c.RepositoryId == jobExec.Repository.RepositoryId).ToList();
             Dictionary<string, List<object>> configValues = new Dictionary<string, List<object>>();
           
            for (var i = 0; i < jobExec.Repository.ConfigValues.Count; i++)
            {
                string value = jobExec.Repository.ConfigValues.ElementAt(i).Value;
                // DataType is passed to Type.GetType, so it must be a name that Type.GetType can
                // resolve, such as "System.Int32". Convert.ChangeType then turns the stored string
                // into that type.
                string valueType = jobExec.Repository.ConfigValues.ElementAt(i).ConfigItem.ConfigItemType.DataType;

                // Rows that share an item name are collected into one list in row order. Two rows
                // named "Host" give {"Host": [first, second]}.
                if (configValues.ContainsKey(jobExec.Repository.ConfigValues.ElementAt(i).ConfigItem.Name))
                {
                    configValues[jobExec.Repository.ConfigValues.ElementAt(i).ConfigItem.Name].Add(Convert.ChangeType(value, Type.GetType(valueType)));
                }
                else{
                    configValues.Add(jobExec.Repository.ConfigValues.ElementAt(i).ConfigItem.Name, new List<object>());
                    configValues[jobExec.Repository.ConfigValues.ElementAt(i).ConfigItem.Name].Add(Convert.ChangeType(value, Type.GetType(valueType)));
                }
            }
            return configValues;
        }


    [HttpPost]
        [Route("FinishJob")]
        public int FinishJob(DateTime limit, [FromBody] Dictionary<string, int> parameters)
        {
            // limit has no FromBody, so it binds from outside the body, such as the query string.
            // When it is absent it stays default(DateTime), which is checked further down.
            int jobExecutionIdTemp;
            int clientId;
            int status;
            int completed;
            parameters.TryGetValue("clientId", out clientId);
            parameters.TryGetValue("jobExecutionId", out jobExecutionIdTemp);
            parameters.TryGetValue("status", out status);
            parameters.TryGetValue("completed", out completed);

            try
            {
                // If no job has this id, First throws, and the outer catch returns -1, as it does
                // for any other exception.
                var jobExec = balancerDbContext.JobExecution.Include(r => r.Repository).ThenInclude(v => v.RepositoryVersion).ThenInclude(t => t.RepositoryType).First(j => j.JobExecutionId == jobExecutionIdTemp);

                // Result codes: 1 on success, -2 when the job belongs to another client, -3 when
                // it is already finished, and -1 on any exception.
                if (jobExec.ClientId == clientId)
                {
                    if (jobExec.FinishedAt == null)
                    {
                        // Status 1 marks the job finished. Any other status on a
                        // "JobExeStrategyByDay" job hands the id and the completed value to
                        // JobExeStrategyByDay.SplitJobExe, and the job is then stamped finished.
                        // Other strategies with other statuses leave FinishedAt unset but still
                        // return 1.
                        if (status == 1)
                        {
                            jobExec.FinishedAt = DateTime.Now;
                            balancerDbContext.Update(jobExec);
                            balancerDbContext.SaveChanges();
                        }
                        else if (jobExec.Repository.RepositoryVersion.RepositoryType.Strategy.Equals("JobExeStrategyByDay"))
                        {
                            JobExeStrategyByDay jobExeStrategy = new JobExeStrategyByDay();
                            jobExeStrategy.SplitJobExe(jobExecutionIdTemp, completed, balancerDbContext);
                            var jobExecute = balancerDbContext.JobExecution.First(j => j.JobExecutionId == jobExecutionIdTemp);
                            jobExecute.FinishedAt = System.DateTime.Now;
                            balancerDbContext.Update(jobExec);
                            balancerDbContext.SaveChanges();
                        }

                        if (limit.Equals(default(System.DateTime)))
                        {
                            return 1;
                        }

                        // Records one limit row for this client and the job's repository type.
                        // FindJob skips that type for this client while LimitUntil has not passed.
                        var clientRepoTypeLimit = new ClientRepoTypeLimit();
                        clientRepoTypeLimit.ClientId = clientId;
                        clientRepoTypeLimit.RepositoryTypeId = jobExec.Repository.RepositoryVersion.RepositoryTypeId;
                        clientRepoTypeLimit.LimitUntil = limit;
                        balancerDbContext.Add(clientRepoTypeLimit);
                        balancerDbContext.SaveChanges();

                        return 1;
                    }
                    else
                    {
                        return -3;
                    }
                }
                else {
                    return -2;
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Scans the zip files in `path`. A file is chosen only when the part of its name before
        /// the first dot equals a stored JobExecutableVersion, so "build.7.zip" is looked up as
        /// "build". When several files match, the last one enumerated wins.
        /// </summary>
        private String getActualZipFile(String path)
        {
            // Throws ArgumentException for a path outside the repository directory.
            // CreateDirectory on path/temporary also creates `path` itself.
            string temporaryDirectory = GetTemporaryDirectory(path);
            var actualFile = "";
            try
            {
                
                if (Directory.Exists(path))
                {

                    foreach (var file in Directory.GetFiles(path, "*.zip"))
                    {
                        var filename = Path.GetFileName(file);
                        filename = filename.Split('.')[0];
                        // SingleOrDefault throws when more than one executable has the same
                        // version. That exception is not one of the two caught below.
                        var version = balancerDbContext.JobExecutable.SingleOrDefault(j => j.JobExecutableVersion == filename);
                        if (version != null)
                        {
                            var temporaryFileNameWithExtension = Path.GetFileName(file);
                            string sourcePath = file;
                            string temporaryDestinationPath = Path.Combine(temporaryDirectory, temporaryFileNameWithExtension);
                            if (!Directory.Exists(temporaryDirectory))
                            {
                                Directory.CreateDirectory(temporaryDirectory);
                            }
                            // The copy goes into the temporary folder, which is removed further
                            // down. The path returned is the original file's.
                            System.IO.File.Copy(sourcePath, temporaryDestinationPath, true);
                            actualFile = Path.GetFullPath(sourcePath);
                        }
                    }
                }
                else
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (ArgumentNullException ane)
            {
            }
            catch (DirectoryNotFoundException dnfe)
            {
            }
            // The temporary folder is deleted recursively, and any failure is ignored.
            try
            {
                Directory.Delete(temporaryDirectory, recursive: true);
            }
            catch (Exception e)
            {
            }

            // An empty string means no matching zip was found, and DownloadFile turns that into
            // 404.
            return actualFile;
        }

        [HttpPost]
        [Route("getTemporaryDirectory")]
        public string GetTemporaryDirectory(string path)
        {
            // A null path or a path outside the JobExecutables folder is rejected. This method is
            // also reachable as a POST endpoint, where it creates the folder.
            if (path == null || !IsInsideDirectory(findRepositaryDirectory(), path))
            {
                throw new ArgumentException("Path is outside of the repository directory", nameof(path));
            }
            string temporaryDirectory = Path.Combine(path, "temporary");
            Directory.CreateDirectory(temporaryDirectory);
            return temporaryDirectory;
        }


        [HttpGet]
        [Route("download")]
        [Produces("application/octet-stream")]
        public ActionResult DownloadFile(string arg1)
        {
            string repositoryTypeName = arg1;
            if (repositoryTypeName == null){
                return BadRequest("ERROR: Name of repositar is null");
            }
            // Path.Combine returns arg1 unchanged when it is rooted, and "../" segments can leave
            // the base. The check below rejects both, so "../x" ends in 400.
            var path = Path.Combine(findRepositaryDirectory(), repositoryTypeName);
            if (!IsInsideDirectory(findRepositaryDirectory(), path))
            {
                return BadRequest("ERROR: Name of repositar is invalid");
            }
            var localFilePath = getActualZipFile(path);
            if (localFilePath.Equals(""))
            {
                return NotFound();
            }
            var fileBytes = System.IO.File.ReadAllBytes(localFilePath);
            // The download name drops the extension, so "v1.zip" is served as "v1".
            return File(fileBytes, "application/octet-stream", Path.GetFileNameWithoutExtension(localFilePath));
        }

        private String findRepositaryDirectory()
        {
            // Resolved against the process working directory, not the content root. The trailing
            // slash is trimmed again by IsInsideDirectory.
            return Path.Combine(new DirectoryInfo(Directory.GetCurrentDirectory()).FullName, "JobExecutables/");
        }

        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // GetFullPath resolves "." and ".." segments before comparing. The separator appended
            // below stops a sibling such as ".../JobExecutablesX" from passing for
            // ".../JobExecutables". The ordinal comparison is case-sensitive.
            var fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return fullPath.Equals(fullBase, StringComparison.Ordinal)
                || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }


        [HttpPost("{clientId}")]
        [Route("saveClientLog")]
        public void saveClientLogToDb(int clientId, [FromBody] String text)
        {
            logger.LogInformation("save client log to db");
            Byte[] log = Encoding.UTF8.GetBytes(text);
            Directory.CreateDirectory(hostingEnvironment.ContentRootPath + "/ClientLogs");
            // The file name combines the client id with a timestamp down to milliseconds. Two logs
            // from the same client share a name only within the same millisecond, and then the
            // existing file is kept while a new row is still added.
            var now = DateTime.Now.ToString("dd_MM_yyyy_HH-mm-ss-fff");
            var fileName = "crashLog_id=" + clientId + "=_" + now;
            var logPath = hostingEnvironment.ContentRootPath + "/ClientLogs/" + fileName;
            var pathToDir = hostingEnvironment.ContentRootPath + "/ClientLogs";

            if (!System.IO.File.Exists(logPath))
            {
                using (FileStream fs = System.IO.File.Create(logPath))
                {
                    for (int i = 0; i < log.Length; i++)
                    {
                        fs.WriteByte(log[i]);
                    }
                }
            }

            var client = new ClientCrash();
            client.ClientId = clientId;
            // The date is parsed back from the same formatted string, so the stored Date matches
            // the timestamp in the file name, truncated to milliseconds.
            client.Date = DateTime.ParseExact(now, "dd_MM_yyyy_HH-mm-ss-fff", CultureInfo.InvariantCulture);
            // LogPath holds the folder and LogName the file name; together they locate the written
            // log.
            client.LogPath = pathToDir;
            client.LogName = fileName;
            balancerDbContext.Add(client);
            try
            {
                balancerDbContext.SaveChanges();
            }catch (DbUpdateException e)
            {
                // The stack traces are logged and the exception is rethrown. The log file stays on
                // disk without a matching row.
                logger.LogInformation(e.StackTrace);
                logger.LogInformation("INNER EXCEPTION");
                logger.LogInformation(e.InnerException?.StackTrace);
                throw;
            }
        }
        [HttpPost]
        [Route("GetAllProjects")]
        public Dictionary<int,string> GetAllProjects()
        {
            // Loads every project and maps each ProjectId to its Name.
            var listProjects = balancerDbContext.Project.ToList();
            var projects = new Dictionary<int,string>();
            foreach(var item in listProjects)
            {
                projects.Add(item.ProjectId,item.Name);
            }
            return projects;
        }
    }
}
