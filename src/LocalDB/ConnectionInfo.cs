/*
 * Holds the file name, provider and extra options for a connection, and joins them into a
 * connection string.
 */
namespace db_client_new.LocalDB
{
    class ConnectionInfo
    {
        private string filename;
        private string provider;
        private string options;

        public ConnectionInfo() { }

        public string FileName
        {
            get { return filename; }
            set { filename = value; }
        }
        public string Provider
        {
            get { return provider; }
            set { provider = value; }
        }
        public string Options
        {
            get { return options; }
            set { options = value; }
        }

        /// <summary>
        /// For example, Provider "P", FileName "cache.db" and Options "Mode=Read" give
        /// "Provider=P;Data Source=cache.db;Mode=Read", and a null property adds nothing.
        /// </summary>
        public string getConnectionString()
        {
            return "Provider=" + Provider + ";Data Source=" + FileName + ";" + Options;
        }
        
    }
}
