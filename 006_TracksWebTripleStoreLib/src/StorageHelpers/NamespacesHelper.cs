/*
 * Holds a static table of prefix-to-namespace mappings, filled once by the static constructor. It
 * copies the table into graph or SPARQL namespace maps so that prefixed names such as rdf:type or
 * tracks:Job, used by the helpers, resolve.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VDS.RDF;

namespace Tracks.Web.TripleStore.Lib.StorageHelpers
{
    public class NamespacesHelper
    {
        private static readonly Dictionary<string, Uri> knownNamespaces = new Dictionary<string, Uri>();
        
        /// <summary> Zaregistruje namespace </summary>
        static NamespacesHelper()
        {
            RegisterNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
            RegisterNamespace("rdfs", "http://www.w3.org/2000/01/rdf-schema#");
            RegisterNamespace("tracks", "http://tracks.dordelix.teldatix.sk/tracksonto#");
            RegisterNamespace("git", "http://dordelix.teldatix.sk/ontologies/GitOnto#");
            RegisterNamespace("gerrit", "http://tracks.dordelix.teldatix.sk/GerritOnto#");
            RegisterNamespace("stack", "http://dordelix.teldatix.sk/ontologies/StackOnto#");
            RegisterNamespace("bugzilla", "http://dordelix.teldatix.sk/ontologies/BugZillaOnto#");
        }
        
        /// <summary> Namespace v slovniku podla kluca </summary>
        public static ReadOnlyDictionary<string, Uri> KnownNamespaces
        {
            // The wrapper is read-only but not a copy, so later registrations show through it.
            get { return new ReadOnlyDictionary<string, Uri>(knownNamespaces); }
        }

        public static void RegisterNamespace(string nspace, string uri)
        {
            // Dictionary.Add throws on a prefix that is already registered, so each prefix can be
            // registered only once.
            knownNamespaces.Add(nspace, new Uri(uri));
        }

        public static void AddNamespaces(INamespaceMapper namespaceMapper)
        {
            // Only prefixes registered before the call are copied into the target map.
            foreach (var pair in knownNamespaces)
            {
                namespaceMapper.AddNamespace(pair.Key, pair.Value);
            }
        }
    }
}
