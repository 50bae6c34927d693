/*
 * Abstracts how controllers get an updateable store, Fuseki or in-memory.
 */
using VDS.RDF.Storage;

namespace Tracks.Web.TripleStore.Lib.StorageHelpers
{
    public interface IStorageFactory
    {
        IUpdateableStorage CreateConnector();
    }
}
