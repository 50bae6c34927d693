using System;
using System.IO;
using System.Linq;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Ontology;
using Tracks.Web.Common.Lib.Models;

namespace Tracks.Web.TripleStore.Lib.StorageHelpers
{
    /// <summary> Class to help use ontologies </summary>
    public class TripleHelper
    {
        /// <summary> Validate the give triple if we have knowledge of the ontology </summary>
        /// <param name="graph"> Graph that needs to be validated </param>
        /// <return> Validated graph </return>
        public static IGraph ValidateGraph(IGraph graph)
        {
            /// helper variables
            IGraph g = new Graph();
            int i;
            INode current;
            BaseTripleCollection ont;
            BaseTripleCollection gra;

            /// 1. load ontology and existing Ontologyname attributes
            ont = LoadOntologies().Triples;

            /// 2. load the given graph
            gra = graph.Triples;

            /// 3. check for Ontology classes
            for (i = 0; i < gra.PredicateNodes.Count(); i++)
            {
                current = gra.PredicateNodes.ElementAt(i);
                // A predicate is kept if it appears as a subject in the ontology triples, and then
                // every triple using it is copied. For example, if the input uses predicates git:a
                // and x:b and only git:a is described, only the git:a triples come back.
                if (ont.WithSubject(current).Count() > 0 ) 
                {
                    g.Assert(gra.WithPredicate(current));
                }
            }
            return g;
        }

        /// <summary>
        /// Vytvory grag reperezentujuci novy triple
        /// </summary>
        /// <returns> Graf reperezentujuci newly created triple</returns>
        /// <param name="triple"> Data, na zaklade ktorych sa ma urobit graf </param>
        public static IGraph TripleToGraph(TripleData triple)
        {
            var graph = new Graph();
            NamespacesHelper.AddNamespaces(graph.NamespaceMap);

            // TripleUri must be absolute. Each predicate string is resolved as a prefixed name
            // against the registered namespaces.
            var tripleGraph = graph.CreateUriNode(new Uri(triple.TripleUri));
            graph.Assert(tripleGraph, graph.CreateUriNode("rdf:type"), graph.CreateUriNode("tracks:triple"));
            graph.Assert(tripleGraph, graph.CreateUriNode("tracks:jobURI"), graph.CreateLiteralNode(triple.JobUri));
            // The loop runs over the objects, so predicates past the object count are never
            // asserted.
            for (int i = 0; i < triple.ObjectValues.Count(); i++ )
            {
                 graph.Assert(tripleGraph, graph.CreateUriNode(triple.PredicateValues[i]), graph.CreateLiteralNode(triple.ObjectValues[i]));
            }

            return graph;
        }

        /// <summary>  Loads all the ontologies from files in the Ontologies directory  </summary>
        /// <returns> graph containing all ontologies</returns>
        public static IGraph LoadOntologies()
        {
            /// helper variables
            IGraph graph = new Graph();
            IGraph temp = new Graph();
            int i;
            /// gettin the array of files in the ontology directory
            string[] Ontologies = Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "Ontologies"));
            NamespacesHelper.AddNamespaces(graph.NamespaceMap);
            /// for each file present
            for (i = 0; i < Ontologies.Count(); i++)
            {
                /// load from file
                temp.LoadFromFile(Ontologies[i]);
                    /// merge existing ontologies together
                graph.Merge(temp);
            }
            return graph;
        }
    }
}
