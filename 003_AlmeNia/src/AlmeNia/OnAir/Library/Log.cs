/*
 * Wraps a single shared NLog logger behind static methods, one per level. Constructing a Log
 * instance replaces the NLog configuration with a file target under %APPDATA%, and Flush shuts
 * NLog down.
 */
using Newtonsoft.Json;
using NLog;
using System;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace AlmeNia.OnAir.Library
{
    public class Log
    {
        /// <summary>
        /// The static methods use this logger even if no Log instance was ever created. File output
        /// depends only on the constructor having run.
        /// </summary>
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public Log()
        {
            // With Info as the minimum level, Debug calls such as Locator's are dropped by this
            // configuration.
            NLog.LogLevel level = NLog.LogLevel.Info;
            var logFilePath = Environment.ExpandEnvironmentVariables("%APPDATA%\\AlmeNia\\OnAir.log");

            // Each construction replaces the whole NLog configuration, not just this one rule.
            LogManager.Setup().LoadConfiguration(builder => builder.ForLogger("*").FilterMinLevel(level).WriteToFile(logFilePath));
        }
        public static void Error(string message)
        {
            logger.Error(message);
        }
        public static void Debug(string message)
        {
            logger.Debug(message);
        }
        public static void Info(string message)
        {
            logger.Info(message);
        }
        public static void Fatal(string message)
        {
            logger.Fatal(message);
        }
        public static void Warning(string message)
        {
            logger.Warn(message);
        }
        public static void Flush()
        {
            // Shutdown flushes pending writes and closes the targets.
            LogManager.Shutdown();
        }
    }
}
