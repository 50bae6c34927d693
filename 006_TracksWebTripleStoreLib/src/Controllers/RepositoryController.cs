/*
 * Exposes a POST endpoint on the controller route that registers a repository in the triple store.
 * It writes the repository's type, repository type and label into the default graph.
 */
using Microsoft.AspNetCore.Mvc;
using VDS.RDF;
using VDS.RDF.Parsing;
using Tracks.Web.Common.Lib.Models;
using Tracks.Web.TripleStore.Lib.StorageHelpers;

namespace Tracks.Web.TripleStore.Lib.Controllers
{
    [Route("api/triplestore/[controller]")]
    [FormatFilter]
    public class RepositoryController : Controller
    {
        private IStorageFactory storageFactoy;

        public RepositoryController(IStorageFactory storageFactoy)
        {
            this.storageFactoy = storageFactoy;
        }
        
        [HttpPost]
        public IActionResult CreateRepository(RepositoryBaseData repositoryData)
        {
            var storageConnector = storageFactoy.CreateConnector();
            // A repository counts as existing when its URI has any rdf:type, so registering it
            // again is rejected.
            if (repositoryData == null || !System.Uri.IsWellFormedUriString(repositoryData.RepositoryUri, System.UriKind.Absolute) || RepositoryHelper.RepositoryExists(storageConnector, repositoryData.RepositoryUri))
            {
                return BadRequest();
            }

            // A null graph reference targets the store's default graph.
            storageConnector.UpdateGraph((IRefNode)null, RepositoryHelper.RepositoryToGraph(repositoryData).Triples, null);
            
            return Ok();
        }
    }
}
