/*
 * Sets up NLog logging, either from a config file in the data folder or from built-in values, and
 * logs the non-success outcomes of operation results. Both setup methods replace
 * LogManager.Configuration as a whole and report which source they used, which ToReadableString
 * turns into text. WithLogging and its async form return the same result after logging it.
 */
using System;
using System.IO;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;

using System.Threading.Tasks;

namespace Garronia
{
    public static class LogHelper
    {
        #region Constants
        /// <summary>
        /// Name under which SetupNLogWithHardcodedValues registers its file target.
        /// </summary>
        private const string EmergencyLogConfigurationTarget = "myLogTarget";
        private const string NlogConfigFileName = "nlog.config";
        private const string FileLogTarget = "file";
        /// <summary>
        /// NLog layout used when the config file's file target has an empty name; shortdate gives
        /// one log file per day.
        /// </summary>
        private const string DefaultLogFileName = "${shortdate}.log";
        #endregion Constants

        #region Enums
        public enum LogConfigurationSource
        {
            ConfigFile,
            HardcodedValues
        }
        #endregion Enums
        #region Methods
        public static IOperationResult<LogConfigurationSource> SetupNLogWithConfigFile()
            => OperationResult.Try(() =>
            {
                var fromFile = new XmlLoggingConfiguration(Path.Combine(SettingsHelper.DataFolderName, NlogConfigFileName));
                // With no target named "file", or one that is not a FileTarget, the loaded
                // configuration is applied untouched.
                if (!(fromFile.FindTargetByName(FileLogTarget) is FileTarget fileTarget))
                {
                    LogManager.Configuration = fromFile;
                    return LogConfigurationSource.ConfigFile;
                }
 
                // Single quotes are trimmed from the layout's string form; a null layout gives
                // null, which then takes the default name below.
                var logFileName = fileTarget.FileName?.ToString().Trim('\'');
                // A name that already has a directory part is an explicit location and is kept as
                // the config file gave it.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(logFileName)))
                {
                    LogManager.Configuration = fromFile;
                    return LogConfigurationSource.ConfigFile;
                }

                if (string.IsNullOrEmpty(logFileName))
                    logFileName = DefaultLogFileName;

                // Example: data folder C:\Data\garronia and name app.log give
                // C:/Data/garronia/app.log, with backslashes turned into forward slashes.
                var fullLogFileName = Path.Combine(SettingsHelper.DataFolderName, logFileName).Replace(@"\", @"/");
                fileTarget.FileName = fullLogFileName;
                LogManager.Configuration = fromFile;
                return LogConfigurationSource.ConfigFile;
            });

        public static IOperationResult<LogConfigurationSource> SetupNLogWithHardcodedValues()
            => OperationResult.Try(() =>
            {
                // Appends to a per-day yyyyMMdd file in the data folder, creating the folder if it
                // is missing; one rule then routes every level to it.
                var fileTarget = new FileTarget
                {
                    FileName = Path.Combine(SettingsHelper.DataFolderName, "${date:format=yyyyMMdd}.log"),
                    ReplaceFileContentsOnEachWrite = false,
                    CreateDirs = true,
                    Encoding = Encoding.UTF8,
                };

                var config = new LoggingConfiguration();
                config.AddTarget(EmergencyLogConfigurationTarget, fileTarget);
                config.AddRuleForAllLevels(fileTarget);
                LogManager.Configuration = config;

                return LogConfigurationSource.HardcodedValues;
            });

        /// <summary>
        /// A value outside the two named cases, such as a cast integer, falls back to its enum
        /// ToString text.
        /// </summary>
        public static string ToReadableString(this LogConfigurationSource source)
            => source switch
            {
                LogConfigurationSource.ConfigFile => "configuration file",
                LogConfigurationSource.HardcodedValues => "preset values",
                _ => source.ToString()
            };

        public static IOperationResult<T> WithLogging<T>(this IOperationResult<T> source, ILogger log)
            => source.Match(
                success => source,
                error =>
                {
                    // Errors are logged at Debug and failures at Error; every branch returns the
                    // incoming result unchanged.
                    log.Debug(error);
                    return source;
                },
                failure =>
                {
                    log.Error(failure);
                    return source;
                });

        public static async Task<IOperationResult<T>> WithLoggingAsync<T>(this Task<IOperationResult<T>> source, ILogger log)
        {
            var sourceResult = await source;

            return sourceResult.Match(
                success => sourceResult,
                error =>
                {
                    log.Debug(error);
                    return sourceResult;
                },
                failure =>
                {
                    log.Error(failure);
                    return sourceResult;
                });
        }

        #endregion Methods
    }
}
