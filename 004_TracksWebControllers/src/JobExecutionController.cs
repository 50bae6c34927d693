/*
 * Lists job executions in the view, filtered by client id, repository name and project name,
 * through the balancer database context. ManageJobExecutions fills in defaults for missing inputs.
 * It then picks one of eight branches from which filters are set. Each branch runs a matching
 * query helper that loads related repository and project data, applies the filters and returns at
 * most the requested number of rows.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Tracks.Web.Balancer.Lib.Models;
using System.Linq;
using System.Collections.Generic;

namespace Tracks.Web.Controllers
{
    public class JobExecutionController : Controller
    {
        /// <summary>
        /// Context handed in by the constructor and shared by every query in this controller.
        /// </summary>
        private BalancerDbContext balancerDbContext;

        public JobExecutionController(BalancerDbContext balancerDbContext)
        {
            this.balancerDbContext = balancerDbContext;
        }   

        /// <summary>
        /// Treats client 0, a null or empty repository and a null or empty project as "no filter"
        /// for that field, so the three inputs give eight cases with exactly one branch each.
        /// </summary>
        public IActionResult ManageJobExecutions(int client, string repository, string project, int entries)
        {
            // Null is changed to an empty string so the Equals checks below never throw and the
            // empty string can stand for "unset".
            if (repository == null)
            {
                repository = "";
            }
            if (project == null) { 
                project = "";
            }
            // A missing or zero entries value becomes 100, so by default at most 100 rows are
            // shown.
            if (entries == 0)
            {
                entries = 100;
            }

            // The normalized values go into TempData so the next request can read back the filter
            // that was applied.
            TempData["client"] = client;
            TempData["repository"] = repository;
            TempData["project"] = project;
            TempData["entries"] = entries;

            List<JobExecution> results = new List<JobExecution>();

            // Example: client=0, repository="web", project=null becomes project="", which selects
            // the repository-only branch with entries 100.
            if ((repository.Equals("")) && (client == 0) && (project.Equals("")))
            {
                // This branch does not include Client, so Client is not loaded for these rows by
                // an Include.
                results = balancerDbContext.JobExecution.Include(r => r.Repository).ThenInclude(p => p.Project).
                    Take(entries).ToList();
            }
            else if ((!repository.Equals("")) && (client == 0) && (project.Equals("")))
            {
                results = filterRepositories(repository, entries);
            }
            else if ((repository.Equals("")) && (client != 0) && (project.Equals("")))
            {
                results = filterClients(client, entries);
            }
            else if ((repository.Equals("")) && (client == 0) && (!project.Equals("")))
            {
                results = filterProjects(project, entries);
            }
            else if ((repository.Equals("")) && (client != 0) && (!project.Equals("")))
            {
                results = filterClientsProjects(client, project, entries);
            }
            else if ((!repository.Equals("")) && (client != 0) && (project.Equals("")))
            {
                results = filterClientsRepositories(client, repository, entries);
            }
            else if ((!repository.Equals("")) && (client == 0) && (!project.Equals("")))
            {
                results = filterProjectsRepositories(project, repository, entries);
            }
            else if ((!repository.Equals("")) && (client != 0) && (!project.Equals("")))
            {
                results = filterClientsProjectsRepositories(client, project, repository, entries);
            }
            return View(results);
        }

        /// <summary>
        /// Matches the client by exact id, while the name filters below match when the name
        /// contains the given text anywhere.
        /// </summary>
        public List<JobExecution> filterClients(int clientId, int entries)
        {
            return balancerDbContext.JobExecution.Include(c => c.Client).Include(r => r.Repository).ThenInclude(p => p.Project).
                Where(x => x.Client.ClientId == clientId).Take(entries).ToList();
        }
        public List<JobExecution> filterProjects(string project, int entries)
        {
            return balancerDbContext.JobExecution.Include(r => r.Repository).ThenInclude(p => p.Project).
                Where(w => w.Repository.Project.Name.Contains(project)).
                Take(entries).ToList();
        }
        /// <summary>
        /// Filters on the repository's own name.
        /// </summary>
        public List<JobExecution> filterRepositories(string repository, int entries)
        {
            return balancerDbContext.JobExecution.Include(r => r.Repository).ThenInclude(p => p.Project).
                Where(r => r.Repository.Name.Contains(repository)).
                Take(entries).ToList();
        }
        /// <summary>
        /// Project and client conditions are combined with AND by chaining Where calls before Take
        /// limits the count.
        /// </summary>
        public List<JobExecution> filterClientsProjects(int clientId, string project, int entries)
        {
            return balancerDbContext.JobExecution.Include(c => c.Client).Include(r => r.Repository).ThenInclude(p => p.Project).
                Where(w => w.Repository.Project.Name.Contains(project)).
                Where(x => x.Client.ClientId == clientId).Take(entries).ToList();
        }
        public List<JobExecution> filterClientsRepositories(int clientId, string repository, int entries)
        {
            return balancerDbContext.JobExecution.Include(c => c.Client).Include(r => r.Repository).ThenInclude(p => p.Project).
                Where(r => r.Repository.Name.Contains(repository)).
                Where(x => x.Client.ClientId == clientId).Take(entries).ToList();
        }
        public List<JobExecution> filterProjectsRepositories(string project, string repository, int entries)
        {
            return balancerDbContext.JobExecution.Include(r => r.Repository).ThenInclude(p => p.Project).
                Where(r => r.Repository.Name.Contains(repository)).
                Where(w => w.Repository.Project.Name.Contains(project)).
                Take(entries).ToList();
        }
        /// <summary>
        /// Applies all three conditions together, and entries caps the filtered result rather than
        /// the whole table.
        /// </summary>
        public List<JobExecution> filterClientsProjectsRepositories(int clientId, string project, string repository, int entries)
        {
            return balancerDbContext.JobExecution.Include(c => c.Client).Include(r => r.Repository).ThenInclude(p => p.Project).
                Where(r => r.Repository.Name.Contains(repository)).
                Where(w => w.Repository.Project.Name.Contains(project)).
                Where(x => x.Client.ClientId == clientId).Take(entries).ToList();
        }
        /// <summary>
        /// Loads the job execution rows into a list, then redirects to ManageJobExecutions with no
        /// route values, so that action runs with all filters unset and the default 100 entries.
        /// </summary>
        public IActionResult FilterJobExecutions()
        {
            var query = balancerDbContext.JobExecution.ToList();
            return RedirectToAction("ManageJobExecutions", "JobExecution");
        }
        /// <summary>
        /// Renders its view with at most five job executions and no filters.
        /// </summary>
        public IActionResult FilterJobExecutions2()
        {
            var query = balancerDbContext.JobExecution.Take(5).ToList();
            return View(query);
        }
    }
}
