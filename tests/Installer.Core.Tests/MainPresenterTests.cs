/*
 * Runs MainPresenter with InstallHelperService end to end against real files and a local HTTP
 * server. Each test instance gets a fresh temporary directory. That directory holds a served
 * folder and an appsettings.json pointing the installer at a listener on a free loopback port, and
 * it becomes the working directory before the presenter is built. Tests publish a version file and
 * archive with Publish, may seed an earlier install with Installed, then call CheckLocalAppAsync
 * or RunAppAsync. They assert the view calls RecordingView captured and the files left in the app
 * folder, and Dispose closes the listener, restores the working directory and deletes both
 * folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Installer.Core;
using Installer.Core.Contracts;
using Xunit;

namespace Installer.Core.Tests
{
    // The installer runs as App and MainWindow wire it, against an update server on 127.0.0.1.
    // All tests stay in this one class: they change the process-wide working directory, so they must not run in parallel.
    public class MainPresenterTests : IDisposable
    {
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temporary
        /// directory and server.
        /// </summary>
        private readonly string workDirectory = Directory.CreateTempSubdirectory("installer-").FullName;
        private readonly string served;
        private readonly string appFolder;
        private readonly HttpListener listener = new HttpListener();
        private readonly RecordingView view = new RecordingView();
        private readonly MainPresenter presenter;

        public MainPresenterTests()
        {
            served = Directory.CreateDirectory(Path.Combine(workDirectory, "served")).FullName;
            // The 32-digit GUID form without hyphens makes the folder under the user profile
            // unique to this test and apart from any real install.
            string folderName = "InventoryAppTest_" + Guid.NewGuid().ToString("N");
            appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folderName);

            // Port 0 lets the operating system choose a free port; the listener is stopped at once
            // so HttpListener can bind that port.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The serving loop is left running in the background until the listener is closed.
            _ = ServeAsync();

            // FolderName is the per-test app folder, while ZipPrefix, Format and
            // FileControlVersion give the archive and version file names that Publish writes, for
            // example InventoryApp_1.0.0.zip.
            File.WriteAllText(Path.Combine(workDirectory, "appsettings.json"),
                $@"{{ ""FileControlVersion"": ""version.txt"", ""Host_port"": ""http://127.0.0.1:{port}/"", ""NameFile"": ""InventoryApp"",
                ""ExeFileName"": ""InventoryAppClient.Wpf.exe"", ""ZipPrefix"": ""InventoryApp_"", ""Format"": "".zip"", ""FolderName"": ""{folderName}"" }}");
            // The settings file sits at this directory's root, so a relative path reaches it once
            // this is the working directory.
            Directory.SetCurrentDirectory(workDirectory);
            presenter = new MainPresenter(new InstallHelperService());
            presenter.Attach(view, null);
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContextAsync throw, which ends ServeAsync
            // through its catch.
            listener.Close();
            Directory.SetCurrentDirectory(previousDirectory);
            // The working directory is restored first, because a directory in use as the working
            // directory cannot be deleted on some platforms.
            Directory.Delete(workDirectory, true);
            if (Directory.Exists(appFolder)) Directory.Delete(appFolder, true);
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // A request for /version.txt maps to served/version.txt; the leading slash is
                // trimmed because Path.Combine drops the first path when the second is rooted.
                string path = Path.Combine(served, context.Request.Url.AbsolutePath.TrimStart('/'));
                // A missing file answers 404, which is how an unpublished version file or a
                // withheld archive reaches the installer as a failure.
                if (File.Exists(path))
                    using (var file = File.OpenRead(path)) await file.CopyToAsync(context.Response.OutputStream);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        // The server's version file, connection-info.json and, unless withArchive is false, that version's archive
        // with a client that marks its working directory when it is started.
        private void Publish(string version, bool withArchive = true)
        {
            // The trailing newline is kept in the installed copy, as the assertions on version.txt
            // show.
            File.WriteAllText(Path.Combine(served, "version.txt"), version + "\n");
            File.WriteAllText(Path.Combine(served, "connection-info.json"), "{}");
            if (!withArchive) return;
            using (var zip = ZipFile.Open(Path.Combine(served, "InventoryApp_" + version + ".zip"), ZipArchiveMode.Create))
            {
                var client = zip.CreateEntry("InventoryAppClient.Wpf.exe");
                // Unix mode 755 goes in the upper 16 bits of the external attributes: 493 << 16 is
                // 32309248, which lets the extracted script keep its execute bit on Unix.
                client.ExternalAttributes = Convert.ToInt32("755", 8) << 16;
                using (var writer = new StreamWriter(client.Open())) writer.Write("#!/bin/sh\ntouch started\n");
                // readme.txt holds the version, so an update test can tell the new archive's files
                // from the old ones.
                using (var writer = new StreamWriter(zip.CreateEntry("readme.txt").Open())) writer.Write(version);
            }
        }

        // An app folder as an earlier install left it; version null leaves out its version file.
        private void Installed(string version)
        {
            Directory.CreateDirectory(appFolder);
            // old.txt is in no archive, so its absence after an update shows the folder was
            // replaced rather than merged.
            File.WriteAllText(Path.Combine(appFolder, "old.txt"), "");
            if (version != null) File.WriteAllText(Path.Combine(appFolder, "version.txt"), version + "\n");
        }

        private string[] AppFiles()
        {
            // Ordinal order puts uppercase before lowercase, so InventoryAppClient.Wpf.exe comes
            // before connection-info.json in the expected arrays.
            return Directory.GetFiles(appFolder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        private string AppFile(string name)
        {
            return File.ReadAllText(Path.Combine(appFolder, name));
        }

        [Fact]
        public async Task FirstInstallExtractsTheServerVersionWithItsVersionFileAndConnectionInfo()
        {
            Publish("1.0.0");

            await presenter.CheckLocalAppAsync();

            // The shortcut's message depends on the platform's shell: only the calls are asserted.
            Assert.Equal(new[] { "DownloadingApp", "DownloadApplication" }, view.Calls);
            // connection-info.json and version.txt are not in the archive, so the installer
            // fetched them from the server separately.
            Assert.Equal(new[] { "InventoryAppClient.Wpf.exe", "connection-info.json", "readme.txt", "version.txt" }, AppFiles());
            Assert.Equal("1.0.0\n", AppFile("version.txt"));
        }

        [Fact]
        public async Task OlderServerVersionLeavesTheAppAsItIs()
        {
            // Compared as text, 1.9.0 would rank above 1.10.0 because 9 sorts after 1; the
            // untouched app shows versions are compared part by part as numbers.
            Installed("1.10.0");
            Publish("1.9.0");

            await presenter.CheckLocalAppAsync();

            Assert.Equal(new[] { "CheckNewVersions" }, view.Calls);
            // A check that finds nothing newer reports success with null info.
            Assert.Equal((true, null), view.Result);
            Assert.Equal("1.10.0\n", AppFile("version.txt"));
        }

        [Fact]
        public async Task NewerServerVersionReplacesTheApp()
        {
            Installed("1.0.0");
            Publish("2.0.0");

            await presenter.CheckLocalAppAsync();

            Assert.Equal(new[] { "UpdatingApp", "UpdateApplication" }, view.Calls);
            // old.txt is gone and readme.txt holds 2.0.0, so the folder's contents came from the
            // new archive.
            Assert.Equal(new[] { "InventoryAppClient.Wpf.exe", "connection-info.json", "readme.txt", "version.txt" }, AppFiles());
            Assert.Equal("2.0.0\n", AppFile("version.txt"));
            Assert.Equal("2.0.0", AppFile("readme.txt"));
        }

        [Fact]
        public async Task RunAppFetchesConnectionInfoAndStartsTheClientInItsFolder()
        {
            Publish("1.0.0");
            await presenter.CheckLocalAppAsync();
            // Deleting the file lets the next assertion show that RunAppAsync downloads it again.
            File.Delete(Path.Combine(appFolder, "connection-info.json"));

            await presenter.RunAppAsync();
            Assert.Equal("{}", AppFile("connection-info.json"));

            // started appears in the app folder because the client script touches it in its
            // working directory.
            string[] expected = { "InventoryAppClient.Wpf.exe", "connection-info.json", "readme.txt", "started", "version.txt" };
            // The client runs as its own process, so the folder is polled up to 100 times at 50
            // ms, about five seconds.
            for (int i = 0; i < 100 && AppFiles().Length < expected.Length; i++) await Task.Delay(50);
            Assert.Equal(expected, AppFiles());
        }

        [Fact]
        public async Task FailuresAreReportedToTheView()
        {
            // Nothing is published yet, so the version file request gets 404 and no app folder is
            // created.
            await presenter.CheckLocalAppAsync();
            Assert.Equal((false, "Couldn`t download remote version file"), view.Result);
            Assert.False(Directory.Exists(appFolder));

            // An install without a version file fails the check before any download.
            Installed(null);
            view.Calls.Clear();
            await presenter.CheckLocalAppAsync();
            Assert.Equal(new[] { "CheckNewVersions" }, view.Calls);
            Assert.Equal((false, "No local version control file."), view.Result);

            // A failed check or update leaves the installed app in place: the first check gets a version file
            // with no version, the last one no file but an earlier check's.
            File.WriteAllText(Path.Combine(appFolder, "version.txt"), "1.0.0");
            // An empty served version with no archive is reported the same way as a missing
            // version file.
            Publish("", withArchive: false);
            view.Calls.Clear();
            await presenter.CheckLocalAppAsync();
            Assert.Equal(new[] { "CheckNewVersions" }, view.Calls);
            Assert.Equal((false, "Couldn`t download remote version file"), view.Result);

            // 2.0.0 is newer than 1.0.0, so an update starts and then finds no archive on the
            // server.
            Publish("2.0.0", withArchive: false);
            view.Calls.Clear();
            await presenter.CheckLocalAppAsync();
            Assert.Equal((false, "Update Failed. No server files."), view.Result);
            Assert.Equal(new[] { "UpdatingApp", "UpdateApplication" }, view.Calls);
            Assert.Equal("1.0.0", AppFile("version.txt"));

            // With no served version file the check fails again, still leaving the local version
            // as it was.
            File.Delete(Path.Combine(served, "version.txt"));
            view.Calls.Clear();
            await presenter.CheckLocalAppAsync();
            Assert.Equal(new[] { "CheckNewVersions" }, view.Calls);
            Assert.Equal("1.0.0", AppFile("version.txt"));
        }

        /// <summary>
        /// Records each view call's name in order and keeps the last success and info pair
        /// reported.
        /// </summary>
        private class RecordingView : IMainView
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// UpdatingApp and DownloadingApp leave Result as it was, since they carry no outcome.
            /// </summary>
            public (bool, string) Result;

            private void Finish(string call, bool success, string info)
            {
                Calls.Add(call);
                Result = (success, info);
            }

            public void CheckNewVersions(bool success, string info) => Finish(nameof(CheckNewVersions), success, info);
            public void DownloadApplication(bool success, string info) => Finish(nameof(DownloadApplication), success, info);
            public void UpdateApplication(bool success, string info) => Finish(nameof(UpdateApplication), success, info);
            public void UpdatingApp() => Calls.Add(nameof(UpdatingApp));
            public void DownloadingApp() => Calls.Add(nameof(DownloadingApp));
        }
    }
}
