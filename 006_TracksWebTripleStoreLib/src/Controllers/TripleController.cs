/*
 * Exposes a POST endpoint that turns posted TripleData into triples and adds them to the default
 * graph of the store.
 */
using Microsoft.AspNetCore.Mvc;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Parsing.Handlers;
using VDS.RDF.Parsing.Tokens;
using Tracks.Web.TripleStore.Lib.StorageHelpers;
using Tracks.Web.Common.Lib.Models;
using Newtonsoft.Json;

namespace Tracks.Web.TripleStore.Lib.Controllers
{
    [Route("api/triplestore/[controller]")]
    [FormatFilter]
    public class TripleController : Controller
    {
        private IStorageFactory storageFactoy;

        public TripleController(IStorageFactory storageFactoy)
        {
            this.storageFactoy = storageFactoy;
        }
        
        [HttpPost]
        public IActionResult CreateTriple(TripleData triple)
        {
            var storageConnector = storageFactoy.CreateConnector();
            // TripleToGraph pairs each object with the predicate at the same index, so more
            // objects than predicates is rejected. Extra predicates are ignored.
            if (triple == null || triple.ObjectValues.Count > triple.PredicateValues.Count)
            {
                return BadRequest();
            }

            storageConnector.UpdateGraph((IRefNode)null, TripleHelper.TripleToGraph(triple).Triples, null);

            return Ok();
        }
    }
}
