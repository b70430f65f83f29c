/*
 * Holds fixed names, command-line argument indexes and a set of folder and file paths that callers
 * build on. The paths come from four roots: the roaming AppData folder (CONFIG_PATH, cached on
 * first read), the NewPath that FileMgtConfig.Load returns, the application's base directory, and
 * the user's Documents folder. ApplicationIndex is shared state: it picks the per-instance data
 * folder and the bracketed title suffix, and it is read again on each access. A few readonly
 * fields are computed from CONFIG_PATH during type initialization, so the textual order of the
 * static fields matters.
 */
using System;
using System.IO;
using System.Reflection;

namespace NortaRix
{
    /// <summary>
    /// Names and paths shared with the main app. Most folder getters create their directory on each
    /// read and swallow errors, so a path is returned even when creation failed.
    /// </summary>
    public static class Constant
    {
        public const int COMMAND_LINE_ARGS_FILE_PATH = 1;
        public const int COMMAND_LINE_ARGS_SCENE_OPTION_DESC = 2;
        public const int COMMAND_LINE_ARGS_RETRY = 3;
        public const int COMMAND_LINE_ARGS_ASPECT = 4;

        private static string applicationTitle = "";
        /// <summary>
        /// When unset, the getter appends the index suffix at read time. The setter appends it at
        /// write time, so a set title keeps the suffix that was current then.
        /// </summary>
        public static string ApplicationTitle
        {
            get
            {
                if (!string.IsNullOrEmpty(applicationTitle))
                {
                    return applicationTitle;
                }
                else
                {
                    // Example: with ApplicationIndex 2 and nothing set, this yields the default
                    // title followed by "(3)".
                    return "示例导播pc端" + ApplicationIndexDisplayText;
                }
            }
            set
            {
                // Setting "" or null while ApplicationIndex is 0 stores "", so the getter keeps
                // returning the default title. With index 1 the same call stores "(2)", which is
                // non-empty and replaces the whole default title.
                applicationTitle = value + ApplicationIndexDisplayText;
            }
        }
        public static string ApplicationWithVersion
        {
            get
            {
                // ApplicationName always returns a literal, so the "" branch is not taken and the
                // result carries no version.
                return ApplicationName == null ? "" : ApplicationName;
            }
        }
        /// <summary>
        /// 厂商
        /// </summary>
        public const string CompanyName = "示例公司";

        public static string ApplicationName
        {
            get
            {
                return "nortarix";
            }
        }

        /// <summary>
        /// Defaults to 0. The title suffix and ConfigDataDirectory read it on each access, so
        /// changing it moves later data-folder reads, while a title that is already set keeps the
        /// suffix it had then.
        /// </summary>
        public static int ApplicationIndex { get; set; }

        /// <summary>
        /// 系统mutex
        /// </summary>
        public static string ApplicationMutexName { get; set; }
        /// <summary>
        /// Index 0 gives "". Index 1 gives "(2)", matching the "data_2" folder in
        /// ConfigDataDirectory.
        /// </summary>
        public static string ApplicationIndexDisplayText
        {
            get
            {
                // A negative index passes this test and gives "(0)" for -1, while
                // ConfigDataDirectory still uses the plain "\data" folder for any value below 1.
                if (ApplicationIndex == 0)
                {
                    return string.Empty;
                }
                return "("+ (ApplicationIndex + 1) + ")";
            }
        }

        /// <summary>
        /// Evaluates to "nortarixDataSources.nortarixDataSource".
        /// </summary>
        public static string DataSourceContextDefaultShortName
        {
            get
            {
                return "nortarixDataSources." + DataSourceContextExtName;
            }
        }

        public static string DataSourceContextExtName
        {
            get
            {
                return "nortarixDataSource";
            }
        }

        public static string ShortcutExtName
        {
            get
            {
                return "nortarixShortcutTemplate";
            }
        }

        public static string ActivatorExtName
        {
            get
            {
                return "nortarixActivators";
            }
        }

        public static string SceneFileExtName
        {
            get
            {
                // Both this and ApplicationName return the literal "nortarix" separately, so
                // changing one does not change the other.
                return "nortarix";
            }
        }

        /// <summary>
        /// 获取应用程序标题
        /// </summary>
        /// <returns></returns>
        public static string GetAppTitle()
        {
            string version = GetVersion();
            return string.Format("版本号：v{0}", new object[] { version });
        }

        public static string GetVersionSuffix()
        {
            // Any text returned here is appended directly to the AppData folder name with no
            // separator, and only CONFIG_PATH uses it.
            return "";
        }

        /// <summary>
        /// 获取程序相关的用户路径
        /// </summary>
        /// <returns></returns>
        public static string GetMyAppDataFolder()
        {
            // Returns a bare folder name, not a path. The CONFIG_PATH getters prefix it with the
            // AppData folder and a backslash.
            return Constant.ApplicationName;
        }

        /// <summary>
        /// Reads the assembly version as two-digit year, month, day and hour. Major is prefixed
        /// with "20", and MinorRevision is the low 16 bits of Revision. Out-of-range parts throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime GetVersionDateTime()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            int year;
            // TryParse fails only when the joined string overflows int, which takes a Major of
            // nine or more digits. An eight-digit Major parses and then throws from the DateTime
            // constructor.
            if (int.TryParse("20" + version.Major.ToString(), out year))
            {
                DateTime dt = new DateTime(year, version.Minor, version.Build, version.MinorRevision, 0, 0);
                return dt;
            }
            return new DateTime(DateTime.Now.Year, version.Minor, version.Build, version.MinorRevision, 0, 0);
        }

        public static string GetVersion()
        {
            string version = "";
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            var minor = v.Minor.ToString() ?? "";
            // Pads one-digit parts to two digits, so 5 becomes "05". Values of two or more digits
            // pass unchanged. Build gets the same treatment below.
            if (v.Minor.ToString().Length == 1)
            {
                minor = "0" + v.Minor.ToString();
            }

            var build = v.Build.ToString() ?? "";
            if (v.Build.ToString().Length == 1)
            {
                build = "0" + v.Build.ToString();
            }

            if (v.Revision > 0)
            {
                version = string.Format("{0}.{1}.{2}.{3}", v.Major, minor, build, v.Revision);
            }
            else
            {
                version = string.Format("{0}.{1}.{2}", v.Major, minor, build);
            }
            return version;
        }
        /// <summary>
        /// Static initializers run in textual order. An initializer that reads CONFIG_PATH must
        /// stay below this line, or the "" here overwrites the cached value.
        /// </summary>
        private static string configPath = "";

        /// <summary>
        /// Cached after the first read. GetVersionSuffix returns "", so this is AppData\nortarix.
        /// </summary>
        public static string CONFIG_PATH
        {
            get
            {
                // Emptiness is the only cache test, so the first read fixes the value for the
                // process. Example: a roaming folder of "...\AppData\Roaming" gives
                // "...\AppData\Roaming\nortarix".
                if (string.IsNullOrEmpty(configPath))
                {
                    var m = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var appVersion = "\\" + GetMyAppDataFolder() + GetVersionSuffix();
                    configPath = m + appVersion;
                }
                return configPath;
            }
        }

        /// <summary>
        /// Kept as a separate cache from configPath, so the two paths are computed independently
        /// even though they are equal while GetVersionSuffix returns "".
        /// </summary>
        private static string configPath2 = "";

        /// <summary>
        /// Never carries the suffix. FileMgtConfig keeps its file here so it is shared across
        /// suffixes.
        /// </summary>
        public static string CONFIG_PATH_WITHOUT_SUFFIX
        {
            get
            {
                if (string.IsNullOrEmpty(configPath2))
                {
                    var m = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var appVersion = "\\" + GetMyAppDataFolder();
                    configPath2 = m + appVersion;
                }
                return configPath2;
            }
        }

        /// <summary>
        /// Fixed at type initialization. The getter only makes sure the folder exists.
        /// </summary>
        private static readonly string title_file_folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\" + ApplicationName + "\\titles";
        /// <summary>
        /// Resolves to Documents\nortarix\titles, and it ignores ApplicationIndex and
        /// FileMgtConfig.
        /// </summary>
        public static string TITLE_FILE_FOLDER
        {
            get
            {
                try
                {
                    if (!Directory.Exists(title_file_folder))
                    {
                        Directory.CreateDirectory(title_file_folder);
                    }
                }
                catch { }
                return title_file_folder;
            }
        }

        public static string NETWORK_TITLE_FILE_FOLDER
        {
            get
            {
                // FileMgtConfig.Load caches its first result, so NewPath stays the same for the
                // process unless Save replaces it.
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "ntitles");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        public static string PLUGINS_FOLDER
        {
            get
            {
                // Path.Combine adds a separator only when NewPath lacks one. It runs outside the
                // try, so an error there (for example a null NewPath) reaches the caller, while a
                // failed CreateDirectory does not.
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "plugins");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        public static string PROJECT_PACKAGE_FOLDER
        {
            get
            {
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "project");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        public static string CHUANG_KIT_FOLDER
        {
            get
            {
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "chuangkit");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        /// <summary>
        /// BaseDirectory normally ends with a separator, so this holds a doubled separator before
        /// "material". Unlike the other folders here, it also ends with a separator.
        /// </summary>
        private static readonly string material_file_folder = AppDomain.CurrentDomain.BaseDirectory + "\\material\\";
        public static string MATERIAL_FILE_FOLDER
        {
            get
            {
                try
                {
                    if (!Directory.Exists(material_file_folder))
                    {
                        Directory.CreateDirectory(material_file_folder);
                    }
                }
                catch { }
                return material_file_folder;
            }
        }

        public static string NETWORK_MATERIAL_FILE_FOLDER
        {
            get
            {
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "material");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        /// <summary>
        /// Built the same way as material_file_folder but without a trailing separator, so callers
        /// must add one before a file name.
        /// </summary>
        private readonly static string origin_title_folder = AppDomain.CurrentDomain.BaseDirectory + "\\titles";
        public static string ORIGIN_TITLE_FOLDER
        {
            get
            {
                try
                {
                    if (!Directory.Exists(origin_title_folder))
                    {
                        Directory.CreateDirectory(origin_title_folder);
                    }
                }
                catch { }
                return origin_title_folder;
            }
        }

        public static string VIRTUAL_SETS_3D_FOLDER
        {
            get
            {
                // Each folder under NewPath is resolved again on every read. It therefore follows
                // whatever FileMgtConfig.Load returns at that moment.
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "VirtualSets3D");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        public static string VIRTUAL_SETS_3D_FIGURE_FOLDER
        {
            get
            {
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "3DFigure");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        /// <summary>
        /// Index 0 uses "\data" and index N uses "\data_{N+1}". Both CONFIG_PATH and the data
        /// folder are created on each read.
        /// </summary>
        public static string ConfigDataDirectory
        {
            get
            {
                var folderIndex = "\\data";
                if (ApplicationIndex >= 1)
                {
                    folderIndex = $"\\data_{ApplicationIndex + 1}";
                }
                var data_path = CONFIG_PATH + folderIndex;
                try
                {
                    // Because this runs inside the try, a failure here also skips the data-folder
                    // creation, yet data_path is still returned.
                    if (!Directory.Exists(CONFIG_PATH))
                    {
                        Directory.CreateDirectory(CONFIG_PATH);
                    }
                    if (!Directory.Exists(data_path))
                    {
                        Directory.CreateDirectory(data_path);
                    }
                }
                catch { }
                return data_path;
            }
        }

        /// <summary>
        /// 数据库文件夹
        /// </summary>
        public static string DBDirectory
        {
            get
            {
                // Unlike ConfigDataDirectory, this ignores ApplicationIndex, so instances with
                // different indexes share one db folder.
                var db_path = CONFIG_PATH + "\\db";
                try
                {
                    if (!Directory.Exists(CONFIG_PATH))
                    {
                        Directory.CreateDirectory(CONFIG_PATH);
                    }
                    if (!Directory.Exists(db_path))
                    {
                        Directory.CreateDirectory(db_path);
                    }
                }
                catch { }
                return db_path;
            }
        }

        /// <summary>
        /// tmp_folder is declared further down but is set during type initialization, before any
        /// getter runs.
        /// </summary>
        public static string TMP_FOLDER
        {
            get
            {
                try
                {
                    if (!Directory.Exists(tmp_folder))
                    {
                        Directory.CreateDirectory(tmp_folder);
                    }
                }
                catch { }
                return tmp_folder;
            }
        }

        public static string OFFICE_FOLDER
        {
            get
            {
                try
                {
                    if (!Directory.Exists(office_folder))
                    {
                        Directory.CreateDirectory(office_folder);
                    }
                }
                catch { }
                return office_folder;
            }
        }

        /// <summary>
        /// Both values are fixed during type initialization from CONFIG_PATH. office_folder lies
        /// inside tmp_folder, so creating it through OFFICE_FOLDER also creates tmp, because
        /// CreateDirectory builds missing parents.
        /// </summary>
        private readonly static string tmp_folder = CONFIG_PATH + "\\tmp";
        private readonly static string office_folder = CONFIG_PATH + "\\tmp\\office";

        public static string LAST_CONFIG_FILE
        {
            get
            {
                try
                {
                    // Each read of ConfigDataDirectory runs its own existence checks. Example:
                    // with index 1 the result is CONFIG_PATH + "\data_2\last.cfg".
                    if (!Directory.Exists(ConfigDataDirectory))
                    {
                        Directory.CreateDirectory(ConfigDataDirectory);
                    }
                }
                catch { }
                return ConfigDataDirectory + "\\last.cfg";
            }
        }

        public static string PROXY_CONFIG_PATH
        {
            get
            {
                try
                {
                    if (!Directory.Exists(ConfigDataDirectory))
                    {
                        Directory.CreateDirectory(ConfigDataDirectory);
                    }
                }
                catch { }
                // Follows the same per-instance folder as LAST_CONFIG_FILE, so each
                // ApplicationIndex has its own proxy.cfg.
                return ConfigDataDirectory + "\\proxy.cfg";
            }
        }

        /// <summary>
        /// BaseDirectory ends with a separator, so the file sits directly in the app folder.
        /// </summary>
        public static string AppProfileFile
        {
            get
            {
                // Path.Combine is given one string that is already joined, so it adds nothing.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "app_profile.ini");
            }
        }

        public static string WriteDataFolder
        {
            get
            {
                // The literal is the name of the folder on disk. Changing it sends readers to a
                // different directory than the one earlier runs wrote to.
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "mointor");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }

        public static string UpdateFolder
        {
            get
            {
                // Like the other NewPath folders, the directory is created on read. A creation
                // failure is swallowed and the path is returned anyway.
                var folder = System.IO.Path.Combine(FileMgtConfig.Load().NewPath, "update");
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch { }
                return folder;
            }
        }
    }
}
