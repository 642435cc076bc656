/*
 * Builds the app's data folder path under local application data and the paths of files and
 * subfolders inside it. Every path is recomputed from DataDirectory on each access, so nothing is
 * cached. Some getters create their folder before returning, while others only combine paths and
 * leave creating the folder to the caller, e.g. through EnsureDataDirectoryExists. It also escapes
 * file names and searches for a previous version's user.config.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IxleLia.Data
{
    public static class ApplicationPaths
    {
        /// <summary>
        /// These are relative subfolders combined with the local application data folder; the
        /// current one is the root for all data paths below.
        /// </summary>
        private const string PreviousVersionSubFolder = @"IxleLia\IxleLia\8.0",
            IxleLiaSubFolder = @"IxleLia\IxleLia\10.0",
            PreviousVersionAppSubFolder = @"Programs\IxleLia\IxleLia 8",
            DatabaseName = "LANRAVANStore.db";

        public const string AppConfigFileName = "IxleLia.exe.config",
            AppExeName = "IxleLia.exe";

        private const string QueryLogDirName = "QueryLogs",
            ConfigurationCacheFileName = "Config.cache";

        public static void EnsureDataDirectoryExists()
        {
            if (!Directory.Exists(DataDirectory))
            {
                Directory.CreateDirectory(DataDirectory);
            }
        }


        /// <summary>
        /// This is the SQLite database file used by SqliteConnectionProvider; this getter does not
        /// create the data directory.
        /// </summary>
        public static string LANRAVANDatabaseLocation => Path.Combine(DataDirectory, DatabaseName);

        public static string ConfigurationCacheFile => Path.Combine(DataDirectory, ConfigurationCacheFileName);

        public static string GetAudioAnalysisCachePath()
        {
            // CreateDirectory also creates a missing data directory above it, so no separate
            // EnsureDataDirectoryExists call is needed here.
            var path = GetDataDirectoryPath("AudioAnalysisCache3");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// The Create option makes the local application data folder exist, but the versioned
        /// subfolder is not created here.
        /// </summary>
        public static string DataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), IxleLiaSubFolder);
        public static string PreviousVersionDataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PreviousVersionSubFolder);   
        
        /// <summary>
        /// Both the previous version's exe and its config are looked up in the same Programs
        /// subfolder of local application data.
        /// </summary>
        public static string PreviousVersionAppConfigPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PreviousVersionAppSubFolder, AppConfigFileName);
        public static string PreviousVersionExePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PreviousVersionAppSubFolder, AppExeName);

        public static string QueryLogDir
        {
            get
            {
                // Query logs go into one folder inside the data directory, which is created on
                // first access.
                var queryLogdir = Path.Combine(DataDirectory, QueryLogDirName);
                if (!Directory.Exists(queryLogdir))
                {
                    Directory.CreateDirectory(queryLogdir);
                }
                return queryLogdir;
            }
        }

        public static string GetDataDirectoryPath(string relativePath)
        {
            return Path.Combine(DataDirectory, relativePath);
        }

        public static string GetAnalysisRequestsLogFolder()
        {
            // Unlike the other paths, this one lives under the user's Documents folder, not the
            // data directory.
            string machineSpecificDocumentsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "IxleLia", "AnalysisRequests");

            if (!Directory.Exists(machineSpecificDocumentsFolder))
            {
                Directory.CreateDirectory(machineSpecificDocumentsFolder);
            }

            return machineSpecificDocumentsFolder;
        }

        public static string GetTempFolder()
        {
            var tempPathFolder = GetDataDirectoryPath("Temp");
            if (!Directory.Exists(tempPathFolder))
            {
                Directory.CreateDirectory(tempPathFolder);
            }
            return tempPathFolder;
        }

        public static string GetExceptionLogPath() => GetDataDirectoryPath("IxleLiaErrorLog.xml");

        public static string GetUpdateFilePath()
        {
            //place updates within the datadirectory, under updates folder
            var folder = GetDataDirectoryPath("updates");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, "update.exe");
        }

        public static string GetMappingFilePath(string fileName)
        {
            var mappingFolder = Path.Combine(DataDirectory, "Mappings");
            if(!Directory.Exists(mappingFolder))
            {
                Directory.CreateDirectory(mappingFolder);
            }
            // The name is escaped so that a mapping name with characters such as '/' still yields
            // a valid file, e.g. "a/b" becomes "a_b".
            return Path.Combine(mappingFolder, fileName.EscapeFileName());
        }

        public static string EscapeFileName(this string fileName)
        {
            foreach (var invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                // Each invalid character is replaced with '_' in turn, so the length never
                // changes.
                fileName = fileName.Replace(invalidFileNameChar, '_');
            }
            return fileName;
        }

        public static string EscapePath(this string path)
        {
            // Only invalid path characters are replaced, so directory separators survive, unlike
            // in EscapeFileName.
            foreach (var invalidFileNameChar in Path.GetInvalidPathChars())
            {
                path = path.Replace(invalidFileNameChar, '_');
            }
            return path;
        }

        public static string GetMappingDirectory()
        {
            // This is the same folder GetMappingFilePath uses, but it is not created here.
            return Path.Combine(DataDirectory, "Mappings");            
        }

        /// <summary>
        /// Finds the user config path associated with the previous LANRAVAN8 program
        /// </summary>
        /// <returns>The path to the corrrect user.config file</returns>
        public static string FindPreviousLANRAVANUserConfigPath()
        {
            //ensure that the previous version exe exists
            if(!File.Exists(PreviousVersionExePath))
            {
                // Null means there is no previous install at its expected exe path.
                return null;
            }
            //get file version of exe
            var versionInfo = FileVersionInfo.GetVersionInfo(PreviousVersionExePath);            

            // The exe's file version string is the search pattern, so any folder at any depth
            // under the company folder whose name equals that version matches.
            var companyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxleLia_LLC");
            if (string.IsNullOrEmpty(versionInfo.FileVersion) || !Directory.Exists(companyFolder))
                return null;
            var folders = Directory.GetDirectories(companyFolder, versionInfo.FileVersion, SearchOption.AllDirectories);

            if (folders.Length > 0)
            {
                // Only the first matching folder is checked, and only its top level, for a
                // user.config file; null is returned if there is none.
                var userConfigFile = Directory.GetFiles(folders.First(), "user.config");
                if (userConfigFile.Length > 0)
                    return userConfigFile.First();
            }
            
            return null;
        }
    }
}
