/*
 * Returns one shared do-nothing logger for every name and reports logging as disabled. Its enable
 * and disable calls have no effect.
 */
namespace BrireRen.Talvovio.Utils.Logger
{
    internal sealed class NoopSolLoggerFactory : ISolLoggerFactory
    {
        private static NoopSolLogger defaultLogger = new NoopSolLogger();

        internal NoopSolLoggerFactory()
        {
        }

        public void DisableLogging()
        {
            return;
        }

        public bool IsLoggingEnabled()
        {
            return false;
        }

        public void EnableLogging()
        {
            return;
        }

        /// <summary>
        /// The name is never read, so a null name also gets the shared instance.
        /// </summary>
        public ISolLogger GetSolLogger(string name)
        {
            return defaultLogger;
        }
    }
}
