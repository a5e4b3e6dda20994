// Stand-in for the maker's Foundation library (logging, resources, reflection and query text helpers).
using System;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;

namespace Fensanix.Foundation.Diagnostics
{
    public interface ILog
    {
        void Error(object message, Exception exception);

        void DebugFormat(string format, params object[] args);
    }

    /// <summary>
    /// Hands logging on to log4net.
    /// </summary>
    public static class LogProvider
    {
        #region Methods

        public static ILog GetLogger(Type type)
        {
            return new Logger(LogManager.GetLogger(type));
        }

        /// <summary>
        /// Replaces the logging configuration by one console appender that shows the given level
        /// and above.
        /// </summary>
        public static void SetConsoleAppender(string level)
        {
            ILoggerRepository repository = LogManager.GetRepository(typeof(LogProvider).Assembly);
            repository.ResetConfiguration();

            ConsoleAppender appender = new ConsoleAppender();
            appender.Layout = new PatternLayout("%level %logger - %message%newline%exception");
            appender.Threshold = repository.LevelMap[level];
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
        }

        #endregion

        private class Logger : ILog
        {
            private readonly log4net.ILog m_log;

            public Logger(log4net.ILog log)
            {
                m_log = log;
            }

            public void Error(object message, Exception exception)
            {
                m_log.Error(message, exception);
            }

            public void DebugFormat(string format, params object[] args)
            {
                m_log.DebugFormat(format, args);
            }
        }
    }
}

namespace Fensanix.Foundation.Resources
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Reads an embedded resource of the assembly as text.
        /// </summary>
        public static string ReadResourceContentAsString(Assembly assembly, string resourceName)
        {
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

namespace Fensanix.Foundation.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Returns "Full.Type.Name, AssemblyName", which Type.GetType resolves.
        /// </summary>
        public static string GetTypeAndAssemblyName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }
    }
}

namespace Fensanix.Foundation.Data.DbClient
{
    public class DbTool
    {
        /// <summary>
        /// Returns a new, empty query builder; the flag is not used by the stand-in.
        /// </summary>
        public DbQueryBuilder GetQueryBuilder(bool flag)
        {
            return new DbQueryBuilder();
        }
    }

    /// <summary>
    /// Builds a query text as it is appended.
    /// </summary>
    public class DbQueryBuilder
    {
        private readonly StringBuilder m_text = new StringBuilder();

        public void AppendFormat(string format, params object[] args)
        {
            m_text.AppendFormat(format, args);
        }

        public override string ToString()
        {
            return m_text.ToString();
        }
    }
}
