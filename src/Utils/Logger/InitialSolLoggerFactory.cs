using BrireRen.Talvovio.Messaging;


namespace BrireRen.Talvovio.Utils.Logger
{
    /// <summary>
    /// InitialSolLoggerFactory is used to wrap the output provider, such that loggers can
    /// output through the provider even when the provider is known at runtime, but not known when
    /// static constructors are called.
    /// </summary>
    class InitialSolLoggerFactory : ISolLoggerFactory
    {
        private static ISolLogger INITIAL_LOGGER = null;

        void WriteToConsoleError(SolLogInfo info) 
        {
            if (info != null)
            {
                // Null entries are dropped rather than written as blank lines.
                System.Console.Error.WriteLine(info);
            }
        }

        public ISolLogger GetSolLogger(string name)
        {
            // The logger is made once, on the first call, and shared by every later caller
            // whatever name it asks for, so later names are ignored.
            if (InitialSolLoggerFactory.INITIAL_LOGGER == null)
            {
                DefaultSolLoggerFactory loggerFactory 
                    = new DefaultSolLoggerFactory(new OnSolLogInfo(WriteToConsoleError), SolLogLevel.Debug);
                InitialSolLoggerFactory.INITIAL_LOGGER = loggerFactory.GetSolLogger(name);
            }
            return InitialSolLoggerFactory.INITIAL_LOGGER;
        }

        public void EnableLogging()
        {
        }

        public void DisableLogging()
        {
        }

        public bool IsLoggingEnabled()
        {
            // Always reports enabled, since the enable and disable calls above change nothing.
            return true;
        }
    }    
}
