/*
 * Represents one RDF statement as three strings (subject, predicate and object) that the
 * constructor sets and any caller may reassign.
 */
using System;

namespace Tracks.Shared.Lib
{
    public class RDFTriple
    {
		public RDFTriple(string rdfsubject, string rdfpredicate, string rdfobject)
		{
			Subject = rdfsubject;
			Predicate = rdfpredicate;
			Object = rdfobject;
		}
		public string Subject { get; set; }
		public string Predicate { get; set; }
		public string Object { get; set; }
	}
}
