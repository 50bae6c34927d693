/*
 * Writes graphs into per-repository named graphs of the triple store and deletes them when
 * projects or repositories are removed. The graph name is the project name, an underscore and the
 * repository name, with spaces turned into hyphens, appended to a fixed endpoint prefix. Insert
 * and delete must therefore build the name the same way. Names come from the balancer database.
 * The daemon endpoint turns a JSON triple list into a graph before calling InsertGraph.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Tracks.Web.Common.Lib.Models;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Query;
using VDS.RDF.Parsing.Handlers;
using VDS.RDF.Storage;
using System.Linq;
using System.Collections.Generic;
using System;
using Tracks.Web.TripleStore.Lib.StorageHelpers;
using Tracks.Web.Balancer.Lib.Models;
using Newtonsoft.Json.Linq;

namespace Tracks.Web.TripleStore.Lib.Controllers
{
    [Route("api/triplestore/rdf")]
    [FormatFilter]
    public class RdfGraphController : Controller
    {
        private IStorageFactory storageFactoy;
        private BalancerDbContext balancerDbContext;
        public RdfGraphController(IStorageFactory storageFactory, BalancerDbContext balancerDbContext)
        {
            this.storageFactoy = storageFactory;
            this.balancerDbContext = balancerDbContext;
        }

        [HttpPost]
        [Route("InsertGraph")]
        public bool InsertGraph([FromBody] IGraph graph, string projectName, string repositoryName)
        {
            // Only triples whose predicate appears as a subject in the ontology files survive.
            // Filtering runs outside the try, so its errors reach the caller.
            graph = TripleHelper.ValidateGraph(graph);
            try
            {
                if (graph.Triples.Count > 0)
                {
                    var storageConnector = storageFactoy.CreateConnector();
                    // For example, project "My Proj" and repository "core" give "My-Proj_core".
                    var graphName = (projectName + "_" + repositoryName).Replace(" ", "-");
                    // Triples are added to the named graph, and any store exception is swallowed
                    // and yields false.
                    storageConnector.UpdateGraph("http://localhost:3030/Tracks/data/" + graphName, graph.Triples, null);

                    return true;
                }
            } catch(Exception)
            {

            }

            return false;
        }

        [NonAction]
        public bool DeleteProjectFromJena(Project project)
        {
            try
            {
                var storageConnector = storageFactoy.CreateConnector();
                string graphName;
                // Repositories are materialized before deleting, and a project without
                // repositories still returns true.
                foreach (var repository in balancerDbContext.Repository.Where(r => r.ProjectId == project.ProjectId).ToList())
                {
                    graphName = project.Name + "_" + repository.Name;
                    graphName = graphName.Replace(" ", "-");
                    storageConnector.DeleteGraph("http://localhost:3030/Tracks/data/" + graphName);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Something went horribly wrong..." + e.StackTrace);
            }

            return false;
        }

        [NonAction]
        public bool DeleteRepositoryFromJena(Repository repo)
        {
            try
            {
                var storageConnector = storageFactoy.CreateConnector();
                // First throws when no project matches, and the catch turns that into false.
                string graphName = balancerDbContext.Project.First(p => p.ProjectId == repo.ProjectId).Name + "_" + repo.Name;
                graphName = graphName.Replace(" ", "-");
                storageConnector.DeleteGraph("http://localhost:3030/Tracks/data/" + graphName);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Something went horribly wrong..." + e.StackTrace);
            }

            return false;
        }

        [HttpPost("{jobExecutionsId}")]
        [Route("PostGraphFromDeamon")]
        public IActionResult PostGraphFromDeamon(long jobExecutionsId, [FromBody] JObject graph)
        {

            if (jobExecutionsId == 0)
            {
                var message = string.Format("JobExecutions with id = {0} not found", jobExecutionsId);
                return BadRequest(message);
            }
       
            JobExecution jobExecutions = null;
            try
            {
                // Repository, Project and ProjectState are loaded eagerly because the state check
                // and the graph name read them. SingleOrDefault throws on duplicate ids, which
                // ends in BadRequest.
                jobExecutions = balancerDbContext.JobExecution
                    .Include(r => r.Repository)
                    .ThenInclude(p => p.Project)
                    .ThenInclude(s => s.ProjectState)
                    .Where(c => c.JobExecutionId == jobExecutionsId).SingleOrDefault();
            }
            catch (Exception e)
            {
                var message = string.Format("Client downloaded invalid jobExecutions" + e);
                return BadRequest(message);
            }

            if (jobExecutions == null)
            {
                var message = string.Format("Client downloaded stopped jobExecutions");
                return BadRequest(message);
            } else if (jobExecutions.Repository.Project.ProjectState.ProjectStateId == 4)
            {
                return BadRequest("Project was closed");
            }

            if (graph == null)
            {
                return BadRequest("IGraph is empty");
            }

            IGraph result = new Graph();
            JToken triples;

            // The body is expected as {"triples": {"$values": [{"s": {"uri"}, "p": {"value"}, "o":
            // {"value"}}]}}.
            graph.TryGetValue("triples", out triples);

            foreach (var triple in triples["$values"])
            {
                var s = triple["s"]["uri"];
                var p = triple["p"]["value"];
                var o = triple["o"]["value"];

                // Entries lacking a subject uri, predicate value or object value are skipped.
                if (s == null || p == null)
                {
                    continue;
                }


                if (o == null)
                {
                    continue;
                }

                // The subject becomes the node URI. The predicate text serves both as the jobURI
                // literal and as the single predicate, and the object becomes its literal value.
                TripleData tripleData = new TripleData();
                tripleData.TripleUri = s.ToString();
                tripleData.JobUri = p.ToString();
                tripleData.ObjectValues = new List<string>();
                tripleData.ObjectValues.Add(o.ToString());
                tripleData.PredicateValues = new List<string>();
                tripleData.PredicateValues.Add(p.ToString());
                // These rdf:type and jobURI triples survive InsertGraph only if the ontology files
                // define those predicates.
                result.Merge(TripleHelper.TripleToGraph(tripleData));
            }
            
            // False from InsertGraph, whether nothing passed the filter or the store failed,
            // yields a bare BadRequest.
            if (InsertGraph(result, jobExecutions.Repository.Project.Name,
                jobExecutions.Repository.Name))
            {
                return Ok();
            }
            return BadRequest();
        }
    }
}
