namespace BrireRen.Talvovio.Utils.Logger
{
    /// <summary>
    /// Hands out loggers by name; SolLogManager holds the factory in use.
    /// </summary>
    internal interface ISolLoggerFactory
    {
        ISolLogger GetSolLogger(string name);

        void EnableLogging();

        void DisableLogging();

        bool IsLoggingEnabled();
    }
}
