/*
 * Holds the process-wide logger factory and level threshold in static fields, starting with a
 * factory that hands out do-nothing loggers and a threshold of Emergency. DefaultSolLogger reads
 * the threshold on every call, so SetLogLevel takes effect at once for loggers already handed out.
 * A factory swap affects only loggers fetched afterwards.
 */
using System;
using BrireRen.Talvovio.Messaging;

namespace BrireRen.Talvovio.Utils.Logger
{
    internal class SolLogManager
    {
        private static NoopSolLoggerFactory defaultFactory = new NoopSolLoggerFactory();
        private static ISolLoggerFactory SOL_LOGGER_FACTORY = defaultFactory;

        private static SolLogLevel m_logLevel = SolLogLevel.Emergency;

        /// <summary>
        /// Leaves the threshold unchanged.
        /// </summary>
        internal static void Init(ISolLoggerFactory factory)
        {
            SOL_LOGGER_FACTORY = factory;
        }

        /// <summary>
        /// Sets the threshold before building the factory. The new factory also clears the shared
        /// logger cache.
        /// </summary>
        internal static void Init(OnSolLogInfo _delegate, SolLogLevel logLevelThreshold)
        {
            SolLogManager.m_logLevel = logLevelThreshold;
            SOL_LOGGER_FACTORY = new DefaultSolLoggerFactory(_delegate);
        }

        internal static ISolLogger GetSolLogger(string loggerName)
        {
            return SOL_LOGGER_FACTORY.GetSolLogger(loggerName);
        }

        /// <summary>
        /// Uses Type.Name without the namespace, so two classes with the same simple name share one
        /// logger.
        /// </summary>
        internal static ISolLogger GetCurrentClassSolLogger(Type t)
        {
            return SOL_LOGGER_FACTORY.GetSolLogger(t.Name);
        }

        internal static SolLogLevel GetLogLevel()
        {
            return m_logLevel;
        }

        internal void EnableLogging()
        {
            SOL_LOGGER_FACTORY.EnableLogging();
        }

        internal void DisableLogging()
        {
            SOL_LOGGER_FACTORY.DisableLogging();
        }

        internal bool IsLoggingEnabled()
        {
            return SOL_LOGGER_FACTORY.IsLoggingEnabled();
        }

        internal static void SetLogLevel(SolLogLevel logLevel)
        {
            m_logLevel = logLevel;
        }
    }
}
