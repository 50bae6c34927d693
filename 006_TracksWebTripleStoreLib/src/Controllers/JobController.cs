/*
 * Records jobs in the triple store and attaches step results to them. Each action gets a connector
 * from the injected factory and checks existence before it writes. Job triples go to the default
 * graph, and step results go to a graph named by the job URI.
 */
using Microsoft.AspNetCore.Mvc;
using VDS.RDF;
using VDS.RDF.Parsing;
using Tracks.Web.Common.Lib.Models;
using VDS.RDF.Query;
using Tracks.Web.TripleStore.Lib.StorageHelpers;

namespace Tracks.Web.TripleStore.Lib.Controllers
{
    [Route("api/triplestore/[controller]")]
    [FormatFilter]
    public class JobController : Controller
    {
        private IStorageFactory storageFactoy;

        public JobController(IStorageFactory storageFactoy)
        {
            this.storageFactoy = storageFactoy;
        }

        [HttpPost("CreateJob")]
        public IActionResult CreateJob(JobBaseData jobData)
        {
            var storageConnector = storageFactoy.CreateConnector();
            // Rejects a missing body, a job URI that is not absolute, or a job URI already typed
            // tracks:Job.
            if (jobData == null || !System.Uri.IsWellFormedUriString(jobData.JobUri, System.UriKind.Absolute) || JobHelper.JobExists(storageConnector, jobData.JobUri))
            {
                return BadRequest();
            }

            // The repository must already have some rdf:type, and NotFound echoes its URI.
            if(!RepositoryHelper.RepositoryExists(storageConnector, jobData.RepositoryUri))
            {
                return NotFound(jobData.RepositoryUri);
            }

            // A null graph reference makes UpdateGraph add the job triples to the store's default
            // graph.
            storageConnector.UpdateGraph((IRefNode)null, JobHelper.JobToGraph(jobData).Triples, null);

            return Ok();
        }

        [HttpPost("SaveStepResults")]
        public IActionResult SaveStepResults(string jobUri, [FromBody]string stepResults)
        {
            var storageConnector = storageFactoy.CreateConnector();
            if (!JobHelper.JobExists(storageConnector, jobUri))
            {
                return NotFound(jobUri);
            }

            IGraph resultGraph = new Graph();
            // StringParser detects the RDF syntax from the text, and a parse error propagates out
            // of the action.
            StringParser.Parse(resultGraph, stepResults);
            // The results sit in the named graph for the job URI, apart from the job's own triples
            // in the default graph.
            storageConnector.UpdateGraph(jobUri, resultGraph.Triples, null);
            
            return Ok();
        }
    }
}
