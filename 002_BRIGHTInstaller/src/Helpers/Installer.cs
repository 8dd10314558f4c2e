/*
 * Installs or updates a desktop application from startup arguments. It checks the database version
 * range, installs the .NET runtime and the Access Database Engine when asked, then downloads a zip
 * package and extracts it over the application directory. For SQL Server it also backs up and
 * migrates the catalog, and it finally writes appsettings. Install drives the steps in a fixed
 * order and raises the static InstallationStepCompleted event before each one so a UI can show
 * progress. The fields set at the start of Install (application path, connection type, SQL
 * credential) are read by the later steps, so Install must run first. Most step failures go to
 * OnError, which writes the log, restores the directory backup if one was made, shows a message
 * and ends the process.
 */
using BRIGHT.Installer.EventArgs;
using static BRIGHT.Installer.Models.BrightApp;
using BRIGHT.Installer.Services;
using BRIGHT.Shared.Abstractions.Settings;
using BRIGHT.Shared.Implementation.Settings;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using Directory = BRIGHT.Installer.Models.Directory;

namespace BRIGHT.Installer.Helpers;

/// <summary>
/// One instance performs one installation; Install fills the state that the private steps share.
/// </summary>
public class Installer
{
    /// <summary>
    /// Static, so subscribers need no reference to the instance; OnUpdateStepCompleted raises it
    /// with a null sender.
    /// </summary>
    public static event EventHandler<InstallationStepCompletedEventArgs>? InstallationStepCompleted;

    /// <summary>
    /// DownloadPackage writes the package here, InstallPackage extracts it and SanitizeTempFiles
    /// deletes it.
    /// </summary>
    private readonly string TEMP_UPDATE_ZIP_PATH = Environment.ExpandEnvironmentVariables("%TEMP%\\BRIGHT-Update.zip");
    /// <summary>
    /// Holds a copy of the application directory taken before extraction; OnError copies it back to
    /// roll back, and SanitizeTempFiles removes it after success.
    /// </summary>
    private readonly string TEMP_UPDATE_FOLDER_PATH = Environment.ExpandEnvironmentVariables("%TEMP%\\BRIGHT-Update-Backup");
    /// <summary>
    /// IsRunTimeUpToDate looks for a folder with exactly this name, so any other installed runtime
    /// version does not count.
    /// </summary>
    private const string DOTNET_VERSION_REQUIRED = "10.0.13";
    private const string DOTNET_NETCORE_NAME = "Microsoft.NETCore.App";

    private readonly IStartupArgsProvider _startupArgsProvider;
    private readonly ILogger _logger;

    /// <summary>
    /// Used for every SQL Server connection; the constructor sets a built-in login, and Install
    /// replaces it with the sqlUsername and sqlPassword arguments when the connection type is SQL.
    /// </summary>
    private SqlCredential _sqlCredential;

    private string _applicationPath = "";
    private string _errorLogPath = "";
    private ConnectionType _connectionType;
    /// <summary>
    /// Set only after the backup copy has returned; OnError checks it so the application directory
    /// is deleted only when a finished copy exists to restore.
    /// </summary>
    private bool _backupCreated;

    public Installer(IStartupArgsProvider startupArgsProvider, ILogger logger)
    {
        _startupArgsProvider = startupArgsProvider;
        _logger = logger;
        _sqlCredential = new SqlCredential("bright", Utility.BuildSecureString("<sql-password>"));
    }

    /// <summary>
    /// Runs the steps in order; a CompatibilityException reaches the caller before anything on disk
    /// has changed, while any other exception goes to OnError, which ends the process.
    /// </summary>
    public async Task Install(string applicationPath, ConnectionType connectionType, AppCompatibility? appCompatibility, AppVersion? appVersion)
    {
        _applicationPath = applicationPath;
        _connectionType = connectionType;

        // The credential must be in place before CheckCompatibility, because that check already
        // queries the server.
        if (_connectionType == ConnectionType.SQL)
        {
            string sqlUsername = _startupArgsProvider.Get("sqlUsername");
            string sqlPassword = _startupArgsProvider.Get("sqlPassword");
            _sqlCredential = new SqlCredential(sqlUsername, Utility.BuildSecureString(sqlPassword));
        }

        // Both prerequisite installers run unless an argument turns them off.
        bool installAccessDbEngine = _startupArgsProvider.GetBool("installAccessDbEngine", true);
        bool installDotNet = _startupArgsProvider.GetBool("installDotNet", true);

        try
        {
            // Both values are needed for the range check; if either is missing, installation
            // proceeds without any version check.
            if (appCompatibility != null && appVersion != null)
            {
                await CheckCompatibility(appCompatibility, appVersion);
            }
            else
            {
                _logger.Info("Skipping compatibility check");
            }

            // InstallDotnetRuntime blocks while the installer process runs, so it is moved to a
            // worker thread.
            if (installDotNet && !IsRunTimeUpToDate())
            {
                OnUpdateStepCompleted("Installing .net runtime..");
                _logger.Info("Installing dotnet runtime");
                await Task.Run(InstallDotnetRuntime);
            }

            if (installAccessDbEngine)
            {
                OnUpdateStepCompleted("Installing Access Database engine..");
                InstallAccessDatabaseEngine();
            }

            OnUpdateStepCompleted("Downloading package..");
            await DownloadPackage();

            OnUpdateStepCompleted("Installing package..");
            await InstallPackage();

            // Backup and migrations run only for SQL Server with a catalog argument; the backup
            // comes first so the state before any script is kept.
            if (_connectionType == ConnectionType.SQL && !string.IsNullOrWhiteSpace(_startupArgsProvider.Get("catalog")))
            {
                OnUpdateStepCompleted("Backing up database..");
                await BackupDatabase();
                OnUpdateStepCompleted("Executing database migrations..");
                await DoMigrations();
            }

            OnUpdateStepCompleted("Creating appsettings..");
            // Runs after extraction so it writes into the new directory; when appCompatibility is
            // null, CreateAppSettings falls back to the DEBUG package.
            await CreateAppSettings(_connectionType, appCompatibility?.BrightCode);

            OnUpdateStepCompleted("Cleaning up..");
            // Cleanup deletes the directory backup, so it must follow every step that could still
            // need a rollback.
            await Task.Run(SanitizeTempFiles);

            _logger.Info("Updated successfully!");

            OnUpdateStepCompleted("Logging process..");
            // Written last so the file holds every earlier entry, including the success line.
            await WriteLog();
        }

        catch (Exceptions.CompatibilityException)
        {
            // Rethrowing keeps compatibility failures out of OnError, so the application directory
            // is left alone and the process keeps running.
            throw;
        }

        catch (Exception ex)
        {
            await OnError(ex, "Install");
        }
    }

    /// <summary>
    /// Compares the database version read from SQL Server or Access with the allowed range; with
    /// min 1.2, max 1.5 and database 1.6 the upper check throws, and with no max any version from
    /// 1.2 upward passes.
    /// </summary>
    private async Task CheckCompatibility(AppCompatibility appCompatibility, AppVersion installVersion)
    {
        try
        {
            int currentDatabaseVersion = 0;

            Version versionToInstall = Utility.ToVersion(installVersion.Version);
            Version appDatabaseVersionMin = Utility.ToVersion(appCompatibility.DatabaseVersionMin);
            Version? appDatabaseVersionMax = Utility.ToVersion(appCompatibility.DatabaseVersionMax);

            // Any connection type other than SQL or Access is rejected here.
            if (_connectionType == ConnectionType.SQL)
            {
                _logger.Info("Checking compatibility SQL");
                currentDatabaseVersion = await SQLHelper.GetDatabaseVersion(GetSqlConnectionString(), _sqlCredential);
            }
            else if (_connectionType == ConnectionType.Access)
            {
                _logger.Info("Checking compatibility Access");
                currentDatabaseVersion = await AccessHelper.GetDatabaseVersion(GetAccessConnectionString());
            }
            else
            {
                throw new NotSupportedException("_connectionType");
            }

            Version currentVersion = Utility.ToVersion(currentDatabaseVersion);
            _logger.Info($"Min version: {appDatabaseVersionMin}, max version: {appDatabaseVersionMax?.ToString() ?? "<empty>"}, Access version: {currentVersion}");

            // The lower bound is inclusive, so a database exactly at the minimum passes.
            if (appDatabaseVersionMin > currentVersion)
            {
                throw new Exceptions.CompatibilityException($"Versie {versionToInstall} is geschikt voor database versie tussen {appDatabaseVersionMin} en {appDatabaseVersionMax}. De huidige versie is {currentVersion}");
            }

            if (appDatabaseVersionMax == null)
            {
                _logger.Info("No max version, proceeding with installation");
                return;
            }

            // The upper bound is inclusive as well.
            if (appDatabaseVersionMax < currentVersion)
            {
                throw new Exceptions.CompatibilityException($"Versie {versionToInstall} is geschikt voor database versie tussen {appDatabaseVersionMin} en {appDatabaseVersionMax}. De huidige versie is {currentVersion}");
            }

            _logger.Info("Min/max version checked, proceeding with installation");
        }
        catch (Exception ex)
        {
            // Logged and rethrown so Install decides: compatibility errors go to the caller,
            // others to OnError.
            _logger.Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Writes the embedded runtime installer to the working directory, runs it and deletes it; on
    /// failure the exception is thrown before the delete, so the temp file stays.
    /// </summary>
    private void InstallDotnetRuntime()
    {
        string tempExeName = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "runtimesetuptemp.exe");
        CreateTempInstaller(tempExeName, Properties.Resources.runtime_setup);

        // A failing exit code shows a message box and throws, and Install passes that exception on
        // to OnError.
        if (!RunDotnetInstaller(tempExeName))
        {
            _logger.Error(".NET installer exit code indicates failure; Something went wrong.", new Exception("No exception was found to pass to the logger."));
            MessageBox.Show("Something went wrong installing the correct .NET framework. Contact BRIGHT.");
            throw new Exception();
        }

        _logger.Info("Removing runtimesetuptemp.exe.");
        FileSystemHelper.DeleteFile(tempExeName);
    }

    private bool RunDotnetInstaller(string tempExeName)
    {
        // Start the dotnet installer.
        Process dotnetInstaller = new()
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = tempExeName,
                Arguments = "/passive", // Automatic setup; no user interactivity.
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = false
            }
        };

        _logger.Info("Running dotnet installer");
        // WaitForExit blocks until the installer ends, so the exit code read below is final.
        dotnetInstaller.Start();
        dotnetInstaller.WaitForExit();

        _logger.Info("Installer exited with code " + dotnetInstaller.ExitCode.ToString());

        return dotnetInstaller.ExitCode == 0 || dotnetInstaller.ExitCode == 1638; // 1638 Already installed.
    }

    /// <summary>
    /// Follows the same pattern as InstallDotnetRuntime for the Access Database Engine, which
    /// provides the ACE OLEDB provider named in GetAccessConnectionString; it runs on the caller's
    /// thread.
    /// </summary>
    public void InstallAccessDatabaseEngine()
    {
        string tempExeName = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "enginetemp.exe");
        CreateTempInstaller(tempExeName, Properties.Resources.AccessDatabaseEngine_X64);

        if (!RunAccessInstaller(tempExeName))
        {
            _logger.Error("Access Database Engine installer exit code indicates failure; Something went wrong.", new Exception("No exception was found to pass to the logger."));
            MessageBox.Show("Something went wrong installing the Access Database Engine. Contact BRIGHT.");
            throw new Exception();
        }

        _logger.Info("Removing enginetemp.exe.");
        FileSystemHelper.DeleteFile(tempExeName);
    }

    private bool RunAccessInstaller(string tempExeName)
    {
        // Start the Access Database Engine installer.
        Process accessInstaller = new()
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = tempExeName,
                Arguments = "/passive", // Automatic setup; no user interactivity.
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = false,
            }
        };

        _logger.Info("Running Access Database Engine installer");
        accessInstaller.Start();
        accessInstaller.WaitForExit();

        _logger.Info("Installer exited with code " + accessInstaller.ExitCode.ToString());

        // Unlike the runtime installer, only exit code 0 counts as success here.
        return accessInstaller.ExitCode == 0;
    }

    private void CreateTempInstaller(string tempExeName, byte[] installerBytes)
    {
        _logger.Info("Creating dotnet installer");

        // FileMode.CreateNew throws if the file already exists, so a leftover from an earlier run
        // is deleted first.
        FileSystemHelper.DeleteFile(tempExeName);

        // Save the embedded resource to somewhere to manipulate it
        using (FileStream stream = new(tempExeName, FileMode.CreateNew, FileAccess.ReadWrite))
        {
            stream.Write(installerBytes, 0, installerBytes.Length);
        }
    }

    /// <summary>
    /// Streams the zip from the download_link argument to TEMP_UPDATE_ZIP_PATH; if the value is not
    /// a valid URI, the Uri constructor throws and the error reaches OnError.
    /// </summary>
    private async Task DownloadPackage()
    {
        _logger.Info("Downloading installation package.");

        try
        {
            using HttpClient client = HttpClientService.GetHttpClient();
            await HttpClientService.DownloadFileAsync(
                client,
                GetDownloadLink(),
                TEMP_UPDATE_ZIP_PATH);
        }
        catch (Exception ex)
        {
            await OnError(ex, "DownloadPackage");
        }
    }

    /// <summary>
    /// The order matters: the old backup is removed, the current directory is copied, the flag is
    /// set, and only then is the zip extracted over the directory.
    /// </summary>
    private async Task InstallPackage()
    {
        _logger.Info("Installing package");

        try
        {
            _logger.Info("Creating a backup.");
            await Task.Run(() =>
            {
                FileSystemHelper.DeleteDirectory(TEMP_UPDATE_FOLDER_PATH);
            });

            await Task.Run(() =>
            {
                FileSystemHelper.CopyDirectory(_applicationPath, TEMP_UPDATE_FOLDER_PATH);
            });
            _backupCreated = true;

            _logger.Info("Overwriting app directory with new files.");
            await Task.Run(() =>
            {
                // With overwrite set to true, files in the zip replace existing ones, and files
                // not in the zip stay where they are.
                System.IO.Compression.ZipFile.ExtractToDirectory(TEMP_UPDATE_ZIP_PATH, _applicationPath, true);
            });
        }
        catch (Exception ex)
        {
            await OnError(ex, "InstallPackage");
        }
    }

    private async Task BackupDatabase()
    {
        _logger.Info("Backing up database");

        try
        {

            // Runs before any migration script so the catalog can be restored if a script fails.
            await SQLHelper.BackupServer(GetSqlConnectionString(), _sqlCredential, _startupArgsProvider.Get("catalog"));
        }
        catch (Exception ex)
        {
            await OnError(ex, "BackupDatabase");
        }
    }

    /// <summary>
    /// Without a migrations folder, only the built-in installer scripts run, after a connection
    /// test. With one, the initial folder runs first, then the built-in scripts, then each
    /// versioned folder newer than the last recorded migration.
    /// </summary>
    private async Task DoMigrations()
    {
        _logger.Info("Starting migration process");

        // brightCode must parse as an integer; this check sits outside the try, so the exception
        // goes to Install's handler and from there to OnError.
        if (!int.TryParse(_startupArgsProvider.Get("brightCode"), out int brightCode))
        {
            throw new ArgumentException("brightCodeCheck");
        }

        try
        {
            string connectionString = GetSqlConnectionString();

            // QueryFolders searches the whole tree and returns null when nothing matches;
            // Directory.Exists returns false for null, so that case also takes the branch below.
            string mainMigrationsFolder = QueryFolders(_applicationPath, "migrations");

            // No migrations folder found; Probably running initial installation (trial).
            if (!System.IO.Directory.Exists(mainMigrationsFolder))
            {
                _logger.Info("Could not find migrations folder");

                if (!await IsValidSqlConnection(connectionString))
                {
                    await OnError(new Exception("No initial migrations folder was found but no connection could be made to the catalog. There might be a create database script missing."), "DoMigrations");
                    return;
                }

                await DoInstallerSqlMigrations(connectionString);
                return;
            }

            _logger.Info("Found migrations folder " + mainMigrationsFolder);

            await DoInitialApplicationSqlMigrations(connectionString, mainMigrationsFolder);
            await DoInstallerSqlMigrations(connectionString);

            List<string> foldersToExecute = await GetMigrationFoldersToExecute(mainMigrationsFolder);
            foreach (string dir in foldersToExecute)
            {
                _logger.Info("Starting migrations for " + Path.GetFileName(dir) + ".");
                await ExecuteScripts(dir, connectionString);
                // Recording after each folder means a later failure leaves the last finished
                // folder as the point to resume from.
                await SQLHelper.SetLastMigrationVersion(Path.GetFileName(dir), brightCode, connectionString, _sqlCredential);
                _logger.Info("Finished migrations for this version.");
            }
        }
        catch (Exception ex)
        {
            await OnError(ex, "DoMigrations");
        }
    }

    private void DoAccessMigrations()
    {
    }

    /// <summary>
    /// Runs the clear_legacy script first, then every embedded script whose name contains
    /// .Resources.Migrations., grouped and ordered by version; within a group, scripts keep the
    /// order GetManifestResourceNames lists them in.
    /// </summary>
    private async Task DoInstallerSqlMigrations(string connectionString)
    {
        _logger.Info("Executing built-in SQL migrations for TblDnet...");

        try
        {
                await SQLHelper.ExecuteSqlScriptFromScriptText(
                    connectionString,
                    _sqlCredential,
                    Properties.Resources.clear_legacy,
                    _startupArgsProvider.Get("catalog"));


            List<Directory> dirs = GetInstallerMigrationScripts();

            var assembly = Assembly.GetExecutingAssembly();
            IEnumerable<string> files = dirs.SelectMany(x => x.Resources);
            foreach (var file in files)
            {
                using (Stream stream = assembly.GetManifestResourceStream(file))
                using (StreamReader reader = new(stream))
                {
                    string result = reader.ReadToEnd();
                    await SQLHelper.ExecuteSqlScriptFromScriptText(
                        connectionString,
                        _sqlCredential,
                        result,
                        _startupArgsProvider.Get("catalog"));
                }
            }
        }
        catch (Exception ex)
        {
            await OnError(ex, "DoInstallerSqlMigrations");
        }
    }

    /// <summary>
    /// Groups embedded migration resources by the version found in their names; a name containing
    /// _1._2._3 matches as 1._2._3, and removing the underscores gives the key 1.2.3.
    /// </summary>
    private static List<Directory> GetInstallerMigrationScripts()
    {
        // Two groups of one to three digits, each followed by a dot and an underscore, then a
        // single digit, so the last part can have only one digit.
        const string pattern = @"(\d{1,3}\._){2}\d";
        List<Directory> installerMigrationFolders = new();
        List<string> files = Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(x => x.Contains(".Resources.Migrations.")).ToList();

        foreach (var mig in files.GroupBy(x => Regex.Match(x, pattern).Value.Replace("_", "")).ToList())
        {
            Directory dir = new Directory(mig.Key);

            // A name without a match gets an empty key and a null Version, and the default
            // comparer sorts such a group before every versioned one.
            if (Version.TryParse(mig.Key, out Version? version))
            {
                dir.Version = version;
            }

            dir.Resources.AddRange(mig);

            installerMigrationFolders.Add(dir);
        }

        installerMigrationFolders = installerMigrationFolders.OrderBy(x => x.Version).ToList();
        return installerMigrationFolders;
    }


    private async Task DoAccessMigrationsTableMigrations(string connectionString)
    {
        _logger.Info("Executing built-in migrations for TblMigrations");

        try
        {
            await AccessHelper.CreateMigrationsTable(connectionString);
            await AccessHelper.CreateMigrationsProcs(connectionString);
        }
        catch (Exception ex)
        {
            await OnError(ex, "DoAccessMigrationsTableMigrations");
        }
    }

    private async Task DoInitialApplicationSqlMigrations(string connectionString, string mainMigrationsFolder)
    {
        try
        {
            // Searches only one level below the migrations folder for a folder named exactly
            // initial; zero matches or more than one are an error.
            string[] availableFolders = System.IO.Directory.GetDirectories(mainMigrationsFolder, "initial");
            if (availableFolders.Length != 1)
            {
                throw new ArgumentException("More than one initial migration folder was specified, or none were found. Contact BRIGHT.");
            }
            await ExecuteScripts(availableFolders.First(), connectionString);
        }
        catch (Exception ex)
        {
            await OnError(ex, "DoInitialApplicationSqlMigrations");
        }
    }

    /// <summary>
    /// Runs each .sql file in the folder against the catalog, in the order Directory.GetFiles
    /// returns them, with no extra sort. A failing script goes to OnError, which ends the process,
    /// so the remaining scripts do not run.
    /// </summary>
    private async Task ExecuteScripts(string scriptsFolder, string connectionString)
    {
        string[] sqlScripts = System.IO.Directory.GetFiles(scriptsFolder, "*.sql");

        string catalog = _startupArgsProvider.Get("catalog");
        string version = Path.GetFileName(scriptsFolder);
        _logger.Info("Starting migrations for " + version + ".");
        _logger.Info(sqlScripts.Length.ToString() + " scripts found.");

        foreach (string script in sqlScripts)
        {
            try
            {
                _logger.Info("Executing script " + script);

                await SQLHelper.ExecuteSqlScript(
                    connectionString,
                    _sqlCredential,
                    script,
                    catalog);
            }
            catch (Exception ex)
            {
                await OnError(ex, version + " - " + script);
            }
        }
    }

    /// <summary>
    /// Returns the versioned folders after the one recorded in the database; with folders 1.0.0,
    /// 1.1.0 and 1.2.0 and 1.1.0 recorded, the index is 1, plus one is 2, so only 1.2.0 is
    /// returned.
    /// </summary>
    private async Task<List<string>> GetMigrationFoldersToExecute(string mainMigrationsFolder)
    {
        _logger.Info("Getting all migrations to execute");

        if (!int.TryParse(_startupArgsProvider.Get("brightCode"), out int brightCode))
        {
            throw new ArgumentException("brightCodeCheck");
        }

        string lastMigration = await SQLHelper.GetLastMigrationVersion(GetSqlConnectionString(), brightCode, _sqlCredential);
        _logger.Info("Currently at migration " + lastMigration);

        // Folders whose names are not three-part versions, such as initial, get a null Version and
        // are dropped; names with equal versions, like 1.01.0 and 1.1.0, are then ordered by
        // ordinal name.
        var filteredMigrations = System.IO.Directory
            .GetDirectories(mainMigrationsFolder)
            .Select(x => new Directory(Path.GetFileName(x))
            {
                FullPath = x,
                Version = TryParseVersion(Path.GetFileName(x))
            })
            .Where(x => x.Version != null)
            .OrderBy(x => x.Version)
            .ThenBy(x => x.Name, StringComparer.Ordinal)
            .ToList();


        // FindIndex gives -1 when the recorded name is not among the folders, so adding one yields
        // 0 and every folder runs.
        int lastMigrationIndex = filteredMigrations.FindIndex(d => d.Name == lastMigration) + 1;

        List<string> toExec = filteredMigrations.Skip(lastMigrationIndex).Select(x => x.FullPath).ToList();

        _logger.Info(toExec.Count.ToString() + " migration folders found to execute:");
        if (toExec.Count > 0)
        {
            _logger.Info(toExec);
        }

        return toExec;
    }

    private static Version? TryParseVersion(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var m = Regex.Match(value, @"^(\d{1,3})\.(\d{1,3})\.(\d{1,3})$");
        return m.Success ? Version.Parse(value) : null;
    }

    /// <summary>
    /// Once the directory backup is deleted here, OnError has nothing left to restore.
    /// </summary>
    private void SanitizeTempFiles()
    {
        _logger.Info("Removing previous version backup.");
        FileSystemHelper.DeleteDirectory(TEMP_UPDATE_FOLDER_PATH);

        _logger.Info("Removing new version ZIP download.");
        FileSystemHelper.DeleteFile(TEMP_UPDATE_ZIP_PATH);

        _logger.Info("Removing migrations directory.");
        FileSystemHelper.DeleteDirectory(Path.Combine(_applicationPath, "migrations"));
    }

    /// <summary>
    /// Writes everything the logger holds to updatelog.txt in a folder beside the application
    /// folder, and keeps the path for the message OnError shows.
    /// </summary>
    private async Task WriteLog()
    {
        string log = _logger.Print();

        // Get install directory.
        string? parentDirPath = Path.GetDirectoryName(_applicationPath.TrimEnd('/', '\\')); // E:\Ool -> E:\
        // When no parent directory can be taken from the application path, the log goes under
        // local application data instead.
        if (string.IsNullOrEmpty(parentDirPath))
        {
            parentDirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        string installFolderPath = Path.Combine(parentDirPath, "BRIGHT-Install");
        if (!System.IO.Directory.Exists(installFolderPath))
        {
            System.IO.Directory.CreateDirectory(installFolderPath);
        }

        string logPath = "";
        try
        {
            logPath = Path.Combine(installFolderPath, "updatelog.txt");
            await File.WriteAllTextAsync(logPath, log);
        }
        // .txt file is in use by other process
        catch (IOException)
        {
            // A new GUID gives a name that cannot clash with the locked file.
            logPath = Path.Combine(installFolderPath, $"updatelog{Guid.NewGuid()}.txt");
            await File.WriteAllTextAsync(logPath, log);
        }
        finally
        {
            // Set in finally so OnError's message shows the last path tried, even when the write
            // failed.
            _errorLogPath = logPath;
        }
    }

    private Uri GetDownloadLink()
    {
        return new Uri(_startupArgsProvider.Get("download_link"));
    }

    private bool IsForceFrameworkUpdate()
    {
        return _startupArgsProvider.GetBool("force_framework_update", false);
    }

    /// <summary>
    /// Rolls back and stops. It writes the log, replaces the application directory with the backup
    /// when one was made, writes the log again, shows the log path and exits the process with -1.
    /// </summary>
    private async Task OnError(Exception ex, string errorMethod = "")
    {
        _logger.Error("Something went wrong at " + errorMethod, ex);
        await WriteLog();

        try
        {
            await Task.Run(() =>
            {
                // Only a backup made by this run replaces the application directory.
                if (_backupCreated)
                {
                    FileSystemHelper.DeleteDirectory(_applicationPath);
                }
            });

            await Task.Run(() =>
            {
                // Recreated so the copy below has an existing target, and so the directory exists
                // even when no backup was made.
                return System.IO.Directory.CreateDirectory(_applicationPath);
            });
        }
        catch
        {
            // Ignored. Directory might not exist.
        }

        await Task.Run(() =>
        {
            if (_backupCreated)
            {
                FileSystemHelper.CopyDirectory(TEMP_UPDATE_FOLDER_PATH, _applicationPath);
            }
        });

        await WriteLog();
        MessageBox.Show("Something went wrong.\r\nError log can be found at " + _errorLogPath + ".\r\nPlease contact BRIGHT Software B.V.");

        Environment.Exit(-1);
    }

    private bool IsRunTimeUpToDate()
    {
        // Checks only the default install locations on drive C.
        return System.IO.Directory.Exists(@"C:\Program Files\dotnet\shared\" + DOTNET_NETCORE_NAME + @"\" + DOTNET_VERSION_REQUIRED)
            || System.IO.Directory.Exists(@"C:\Program Files (x86)\dotnet\shared\" + DOTNET_NETCORE_NAME + @"\" + DOTNET_VERSION_REQUIRED);
    }

    private string GetSqlConnectionString()
    {
        string catalog = _startupArgsProvider.Get("catalog");
        string dataSource = _startupArgsProvider.Get("database");

        // The login is not part of the string; it travels separately in _sqlCredential.
        // TrustServerCertificate accepts the server certificate without validating it.
        return $"Data Source={dataSource};Initial Catalog={catalog};TrustServerCertificate=true";
    }

    private string GetAccessConnectionString()
    {
        string accessPath = _startupArgsProvider.Get("access_path");

        return @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + accessPath;
    }

    /// <summary>
    /// Searches recursively below startFolder and returns the first folder named folderName, or
    /// null when the start folder is missing or nothing matches.
    /// </summary>
    private string? QueryFolders(string startFolder, string folderName)
    {
        var rootDirectory = new DirectoryInfo(startFolder);
        if (!rootDirectory.Exists)
        {
            return null;
        }

        IEnumerable<DirectoryInfo> directories = rootDirectory.GetDirectories(folderName, SearchOption.AllDirectories);
        return directories.FirstOrDefault()?.FullName;
    }

    internal static void OnUpdateStepCompleted(string message)
    {
        InstallationStepCompleted?.Invoke(null, new(message));
    }

    /// <summary>
    /// Only SqlException counts as a failed connection; any other exception propagates to the
    /// caller.
    /// </summary>
    private async Task<bool> IsValidSqlConnection(string connectionString)
    {
        using SqlConnection conn = new(connectionString, _sqlCredential);

        try
        {
            await conn.OpenAsync();
            return true;
        }
        catch (SqlException)
        {
            return false;
        }
    }

    /// <summary>
    /// Leaves an existing Config/appsettings.json untouched. Otherwise it builds the settings from
    /// the startup arguments, storing null for each one HasValue reports as absent, and saves them
    /// through SettingsService.
    /// </summary>
    private async Task CreateAppSettings(ConnectionType connectionType, Package? brightCode)
    {
        var appDir = _applicationPath;

        var dest = Path.Combine(appDir, "Config", "appsettings.json");
        if (File.Exists(dest))
        {
            _logger.Info("Existing appsettings.json found. Keeping the current configuration.");
            return;
        }

        var settingsService = new SettingsService(appDir);

        var appSettings = new AppSettings
        {
            ConnectionInfo = new ConnectionInfo
            {
                Package = brightCode ?? Package.DEBUG,
                ConnectionType = connectionType,
                AccessPath = _startupArgsProvider.HasValue("access_path") ? _startupArgsProvider.Get("access_path") : null,
                Database = _startupArgsProvider.HasValue("catalog") ? _startupArgsProvider.Get("catalog") : null,
                Server = _startupArgsProvider.HasValue("database") ? _startupArgsProvider.Get("database") : null,
                Username = _startupArgsProvider.HasValue("sqlUsername") ? _startupArgsProvider.Get("sqlUsername") : null,
                Password = _startupArgsProvider.HasValue("sqlPassword") ? _startupArgsProvider.Get("sqlPassword") : null
            },
        };

        await settingsService.SaveAppSettingsAsync(appSettings);
    }
}
