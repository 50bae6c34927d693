/*
 * Hands out one shared in-memory store, so data persists across requests for this factory's
 * lifetime.
 */
using VDS.RDF.Storage;

namespace Tracks.Web.TripleStore.Lib.StorageHelpers
{
    public class InMemoryStorageFactory : IStorageFactory
    {
        private readonly InMemoryManager inMemoryManager = new InMemoryManager();
        
        public IUpdateableStorage CreateConnector()
        {
            return inMemoryManager;
        }
    }
}
