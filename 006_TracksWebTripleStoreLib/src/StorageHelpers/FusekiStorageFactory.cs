/*
 * Creates a new Fuseki connector from the configured connection string on every call, so each
 * controller action gets its own connector.
 */
using VDS.RDF.Storage;

namespace Tracks.Web.TripleStore.Lib.StorageHelpers
{
    public class FusekiStorageFactory : IStorageFactory
    {
        /// <summary> Cesta k jena databáze </summary>
        public static string jenaUrl = "http://localhost:3030/Tracks/data";

        private readonly string connectionString;

        public FusekiStorageFactory(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public IUpdateableStorage CreateConnector()
        {
            return new FusekiConnector(connectionString);
        }
    }
}
