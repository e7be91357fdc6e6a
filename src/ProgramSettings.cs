namespace db_client_new
{
    /// <summary>
    /// These are const values, which are copied into every caller at build time. After changing
    /// one, rebuild everything that uses it.
    /// </summary>
    public class ProgramSettings
    {
        //application data file
        public const string APP_SETTINGS = "settings.cfg";
        //local cache [ access MS database]
        public const string CACHE_DB = "cache";
        //com codes
        public const int COM_CODE_SEARCH = 1;
        public const int COM_CODE_INSERT = 2;
        public const int COM_CODE_UPDATE = 3;
        public const int COM_CODE_DELETE = 4;
        public const int COM_CODE_LAST = 5;
        public const int COM_CODE_DUMP = 6;
        //max records in database
        public const int MAX_RECORDS = 100;

        //access modifiers
        public const int APP_FOR_ALL_USER = 0;
        public const int APP_FOR_EDITOR = 1;

        //APP_VERSION
        public const int APP_CURRENT_VERSION = 0;
    }
}
