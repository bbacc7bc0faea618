/*
 * Installs, updates, configures and launches a client application in a folder under the user's
 * profile, using settings from appsettings.json in the working directory. Every server address is
 * Host_port concatenated with a file name, and each download goes through DownloadFile, which
 * returns false instead of throwing. A version text file is fetched first, and its first line
 * names the archive to fetch. The archive is extracted into the install folder, the version file
 * is moved in beside it, and shortcuts to the installer are made. Comparing that stored file with
 * the server copy decides whether an update is due.
 */
using Installer.Core.Contracts;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Installer.Core
{
    public class InstallHelperService : IInstallHelperService
    {
        private string UserName;
        private string LocalPath;
        /// <summary>
        /// Install path with a trailing separator, so file names can be appended by plain
        /// concatenation. For example, FolderName "App" gives the profile folder, then "App", then
        /// a separator.
        /// </summary>
        private string FullLocalPath;
        string[] AllFiles;
        private Appsettings appsettings;

        public InstallHelperService()
        {
            this.UserName = Environment.UserName;
            this.LocalPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Settings must load before FullLocalPath is built, because the path depends on
            // FolderName. A missing appsettings.json throws here.
            this.appsettings = DeserializationJsonFile();
            this.FullLocalPath = Path.Combine(this.LocalPath, appsettings.FolderName) + Path.DirectorySeparatorChar;
           

        }
        /// <summary>
        /// Joins the entry assembly's folder with the current process name and ".exe"; the
        /// shortcuts made after install point at this path.
        /// </summary>
        private string GetCurrentAppPath()
        {
            var exePath = Assembly.GetEntryAssembly().Location;
            var appRoot = Path.GetDirectoryName(exePath);
            var mylocation = Path.Combine(appRoot, System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe");
            return mylocation;
        }
        /// <summary>
        /// Ends every process with that exact name so the installed client is not running while its
        /// files are replaced. A failed kill throws to the caller.
        /// </summary>
        private void KillRunningClient() 
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process proc in processes)
            {
                if (proc.ProcessName == "InventoryAppClient.Wpf")
                {
                    proc.Kill();
                }
            }
        }
        /// <summary>
        /// Reads the whole file as text in the system default encoding, then sets the field as well
        /// as returning it.
        /// </summary>
        private Appsettings DeserializationJsonFile()
        {
            string json = null;

            using (FileStream fs = File.OpenRead("appsettings.json"))
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                json = System.Text.Encoding.Default.GetString(buffer);
            }

            this.appsettings = Newtonsoft.Json.JsonConvert.DeserializeObject<Appsettings>(json);

            return this.appsettings;
        }

        

        /// <summary>
        /// Sends a GET and streams the body into a local file in 1024-byte chunks, overwriting any
        /// existing file. Any exception, including an error status raised by GetResponse, yields
        /// false, so callers see only success or failure.
        /// </summary>
        private async Task<bool> DownloadFile(string remotePath, string localPath)
        {
            try
            {
                //Declaring the http web request
                var httpRequest = (HttpWebRequest)WebRequest.Create(remotePath);
                httpRequest.Method = "GET";

                //Getting the http response
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                //Gets the stream associated with the http response
                Stream httpResponseStream = httpResponse.GetResponseStream();

                //Get the buffer and a variable to hold how much has been read
                int bufferSize = 1024;
                byte[] buffer = new byte[bufferSize];
                int bytesRead = 0;

                //Creates a file on the pc to write the received file to
                using (FileStream fileStream = File.Create(localPath))
                {

                    //Reads the stream to see the bytes left
                    while ((bytesRead = await httpResponseStream.ReadAsync(buffer, 0, bufferSize)) > 0)
                    {
                       
                        //Writes the file from the buffer
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            
        }

        /// <summary>
        /// Returns only the first line, or null for an empty file. Relative paths resolve against
        /// the working directory.
        /// </summary>
        private string ReadVersionFile(string path)
        {
            using (StreamReader sr = new StreamReader(path))
            {
                string line = sr.ReadLine();
                return line;
            }
        }
        /// <summary>
        /// Checks only that the folder exists, not what it contains.
        /// </summary>
        public bool IsLocalAppExists()
        {
            if (Directory.Exists(this.FullLocalPath)) return true;
            else return false;
        }
        public async Task<(bool,string)> DownloadApplicationAsync()
        {
            // Called outside the try, so an exception from killing a process reaches the caller
            // instead of becoming a message.
            KillRunningClient();
            try
            {
                var result = await DownloadFile(appsettings.Host_port + appsettings.FileControlVersion, appsettings.FileControlVersion);

                if (result)
                {
                    var version = ReadVersionFile(appsettings.FileControlVersion);

                    // For example, ZipPrefix "app_", version "1.4" and Format ".zip" request
                    // Host_port + "app_1.4.zip", saved in the working directory.
                    var zipResult = await DownloadFile(appsettings.Host_port + appsettings.ZipPrefix + version + appsettings.Format, appsettings.NameFile + ".zip");

                    if (zipResult)
                    {
                        ZipFile.ExtractToDirectory(appsettings.NameFile + ".zip", this.FullLocalPath);
                        File.Delete(appsettings.NameFile + ".zip");
                        File.Move(appsettings.FileControlVersion, this.FullLocalPath + appsettings.FileControlVersion);
                        

                        ShortcutManager.CreateShortcut("Inventory", GetCurrentAppPath() ?? "", null, ShortcutLocation.DESKTOP);
                        ShortcutManager.CreateShortcut("Inventory", GetCurrentAppPath() ?? "", null, ShortcutLocation.START_MENU);
                        return (true, "Download completed.");
                    }

                }

                // Reached when either download fails, so both cases share this message.
                return (false, "Couldn`t download remote version file");

            }
            catch(Exception e)
            {
                return (false, e.Message);
              
            }
        }
        /// <summary>
        /// Lists only top-level files and compares full paths by exact, case-sensitive string
        /// equality. Directory.GetFiles throws if the folder is missing, which is why the presenter
        /// calls this only after IsLocalAppExists.
        /// </summary>
        public Tuple<bool,string> CheckLocalVersionControlFile()
        {
            AllFiles = System.IO.Directory.GetFiles(this.FullLocalPath);

            foreach(var item in AllFiles)
            {
                if (item == this.FullLocalPath + appsettings.FileControlVersion)
                {
                    return new Tuple<bool,string>(true,"");
                }
            }

            return new Tuple<bool, string>(false, "No local version control file.");
        }
        /// <summary>
        /// Returns false only when the server version is strictly newer, true when it is equal or
        /// older, and null when the download fails or either line is not a valid version. For
        /// example, local "1.2" and remote "1.10" compare minor 2 against 10 and give false. Remote
        /// "1.2.0" against local "1.2" also gives false, because a missing build number ranks below
        /// 0.
        /// </summary>
        public async Task<bool?> CheckVersionsEqualityAsync()
        {
            try
            {
                var result = await DownloadFile(appsettings.Host_port + appsettings.FileControlVersion, "remote_" + appsettings.FileControlVersion);
                if (!result) return null;

                var remoteVersion = ReadVersionFile("remote_" + appsettings.FileControlVersion);

                var localVersion = ReadVersionFile(this.FullLocalPath + appsettings.FileControlVersion);

                Version userVersion = new Version(localVersion);

                Version serverVersion = new Version(remoteVersion);

                if (serverVersion.CompareTo(userVersion) > 0)
                    return false;
                else
                    //Stable version
                    return true;
            }
            catch (Exception)
            {
                return null;
            }
        }
        private class MyWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest webRequest = base.GetWebRequest(uri);
                webRequest.Timeout = 300000;
                return webRequest;
            }
        }

        public async Task<(bool,string)> UpdateApplicationAsync()
        {
            try
            {

                
                KillRunningClient();
                var result = await DownloadFile(appsettings.Host_port + appsettings.FileControlVersion, appsettings.FileControlVersion);

                if (result)
                {
                    var version = ReadVersionFile(appsettings.FileControlVersion);

                    var zipResult = await DownloadFile(appsettings.Host_port + appsettings.ZipPrefix + version + appsettings.Format, appsettings.NameFile + ".zip");

                    if (zipResult)
                    {
                        // The old install, including any fetched connection-info.json, is removed
                        // only after the new archive has downloaded, so a failed download leaves
                        // it in place.
                        Directory.Delete(this.FullLocalPath, true);
                        Directory.CreateDirectory(this.LocalPath);
                        ZipFile.ExtractToDirectory(appsettings.NameFile + ".zip", this.FullLocalPath);
                        File.Delete(appsettings.NameFile + ".zip");
                        File.Move(appsettings.FileControlVersion, this.FullLocalPath + appsettings.FileControlVersion);

                        ShortcutManager.CreateShortcut("Inventory", GetCurrentAppPath() ?? "", null, ShortcutLocation.DESKTOP);
                        ShortcutManager.CreateShortcut("Inventory", GetCurrentAppPath() ?? "", null, ShortcutLocation.START_MENU);
                        return (true, "New Version installed.");
                    }
                    return (false, "Update Failed. No server files.");
                }

                return (false, "Couldn`t download remote version file");

            }
           catch(Exception e)
            {
                return (false, e.Message);
              
            }
        }
        /// <summary>
        /// Runs the configured executable from the install folder, with that folder as the working
        /// directory. A missing file throws to the caller.
        /// </summary>
        public void StartApplication()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WorkingDirectory = this.FullLocalPath;
            startInfo.FileName = this.FullLocalPath + appsettings.ExeFileName;
            Process.Start(startInfo);
        }

        /// <summary>
        /// Saves connection-info.json into the install folder. The download result is discarded, so
        /// a failure is not reported.
        /// </summary>
        public async Task GetConfigAsync()
        {
            await DownloadFile(appsettings.Host_port + "connection-info.json", this.FullLocalPath + "connection-info.json");
        }



    }
}
