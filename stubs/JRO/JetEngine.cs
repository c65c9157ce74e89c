// Stand-in for the Jet engine's COM class JRO.JetEngine, which Windows alone has: the Jet
// database engine is not rebuilt here. CompactDatabase writes the destination as a plain copy
// of the source, with no compaction.
using System.Data.Common;
using System.IO;
using System.Runtime.InteropServices;

namespace JRO
{
    [ProgId("JRO.JetEngine")]
    public class JetEngine
    {
        public void CompactDatabase(string SourceConnection, string DestConnection)
        {
            string source = DataSource(SourceConnection);
            string destination = DataSource(DestConnection);
            // Like Jet, it refuses to write over an existing database
            if (File.Exists(destination))
            {
                throw new IOException("Database already exists: " + destination);
            }
            File.Copy(source, destination);
        }

        private static string DataSource(string connection)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connection;
            return (string)builder["Data Source"];
        }
    }
}
