/*
 * Creates DefaultSolLogger instances and caches them by name in static storage, so every factory
 * instance and every caller asking for the same name gets the same logger. The callback is static
 * too: constructing a factory replaces it and empties the cache, while loggers handed out earlier
 * keep the callback they were built with.
 */
using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Utils.Logger
{
    internal class DefaultSolLoggerFactory : ISolLoggerFactory
    {
        /// <summary>
        /// Uses the default string comparer, so lookups are case-sensitive and "Info" and "info"
        /// get separate loggers.
        /// </summary>
        private static IDictionary<string, ISolLogger> SOL_LOGGERS_BYNAME = new Dictionary<string, ISolLogger>();
        private static BrireRen.Talvovio.Messaging.OnSolLogInfo _delegate = null;

        internal DefaultSolLoggerFactory (BrireRen.Talvovio.Messaging.OnSolLogInfo logDelegate)
        {
            _delegate = logDelegate;
            SOL_LOGGERS_BYNAME.Clear();
        }

        /// <summary>
        /// Also sets the global threshold that every DefaultSolLogger reads (see SolLogManager).
        /// </summary>
        internal DefaultSolLoggerFactory(BrireRen.Talvovio.Messaging.OnSolLogInfo logDelegate, BrireRen.Talvovio.Messaging.SolLogLevel logLevel)
            : this(logDelegate)
        {
            SolLogManager.SetLogLevel(logLevel);
        }

        public ISolLogger GetSolLogger(string name)
        {
            ISolLogger logger;
            // Loggers are asked for from several threads at once, so the cache is used under its
            // own lock.
            lock (SOL_LOGGERS_BYNAME)
            {
                try {
                    // A logger is built only on first request for a name, with whatever callback
                    // is current at that moment.
                    if (SOL_LOGGERS_BYNAME.ContainsKey(name))
                    {
                        logger = SOL_LOGGERS_BYNAME[name];
                    }
                    else
                    {
                        var l = new DefaultSolLogger(name, _delegate);
                        SOL_LOGGERS_BYNAME[name] = l;
                        logger = l;
                    }
                }
                catch (Exception)
                {
                    var l = new DefaultSolLogger(name, _delegate);
                    SOL_LOGGERS_BYNAME[name] = l;
                    logger = l;
                }
            }
            return logger;
        }

        /// <summary>
        /// Enabling and disabling are per logger through ISolLogger. These factory-level calls
        /// change nothing.
        /// </summary>
        public void EnableLogging()
        {
            return;
        }

        public void DisableLogging()
        {
            return;
        }

        /// <summary>
        /// Reports true whatever the state of the loggers it has created.
        /// </summary>
        public bool IsLoggingEnabled()
        {
            return true;
        }
    }
}
