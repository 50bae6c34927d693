/*
 * Holds an RDF graph as a settable list of triples that starts empty.
 */
using System.Collections.Generic;

namespace Tracks.Shared.Lib
{
	public class RDFGraph
    {
		public RDFGraph()
		{
			Triples = new List<RDFTriple>();
		}
		public List<RDFTriple> Triples { get; set; }
	}
}
