/*
 * Drives the installer window. At startup it either checks an existing install against the server
 * or downloads a fresh one, then fetches connection settings. Service calls run on the thread pool
 * and their results are copied into locals, so view callbacks happen only after each await
 * returns. Attach must be called before any public method, because every branch reports through
 * View.
 */
using System;
using System.Threading.Tasks;

namespace Installer.Core.Contracts
{
    public class MainPresenter : IPresenter<IMainView>
    {

        private readonly IInstallHelperService _installHelperService;
        private IMainView View { get; set; }

        public MainPresenter(IInstallHelperService installHelperService)
        {
            _installHelperService = installHelperService;
        }
        
        /// <summary>
        /// Always ends by fetching config, even after a failed download or update. If the install
        /// folder is missing, that fetch simply fails without reporting.
        /// </summary>
        public async Task CheckLocalAppAsync()
        {
            if (_installHelperService.IsLocalAppExists())
            {
                await CheckNewVersionsAsync();
            }
            else
            {
                await DownloadApplicationAsync();
            }
            await GetConfigAsync();
        }

        private async Task GetConfigAsync()
        {
             await _installHelperService.GetConfigAsync();
        }

        private async Task CheckNewVersionsAsync()
        {
            var localVer = _installHelperService.CheckLocalVersionControlFile();

            if (localVer.Item1)
            {
                bool? success = false;
                // Blocks a pool thread on the service task, and the three-state result picks the
                // branch. True means the install is up to date. Null means the remote file could
                // not be fetched or parsed. False means the server is newer and starts an update.
                await Task.Run(() =>
                {
                    success = _installHelperService.CheckVersionsEqualityAsync().Result;
                });
                    
                if(success == true) View.CheckNewVersions(true, null);
                else if (success == null) View.CheckNewVersions(false, "Couldn`t download remote version file");
                else await UpdateApplicationAsync();
            }
            else
            {
                // Item2 carries the service's reason, here that the version file is missing.
                View.CheckNewVersions(false, localVer.Item2);
            }
        }

        public async Task UpdateApplicationAsync()
        {
            View.UpdatingApp();

            bool success = false;
            string info = null;
            
           await Task.Run(() => 
            {
                var result = _installHelperService.UpdateApplicationAsync().Result;
                success = result.Item1;
                info = result.Item2;
            });

            View.UpdateApplication(success, info);
        }
        public async Task DownloadApplicationAsync()
        {
            View.DownloadingApp();

            bool success = false;
            string info = null;

            await Task.Run(() =>
            {
                var result = _installHelperService.DownloadApplicationAsync().Result;
                success = result.Item1;
                info = result.Item2;
            });
            

            View.DownloadApplication(success, info);
        }
        public async Task RunAppAsync()
        {
            await _installHelperService.GetConfigAsync();
            _installHelperService.StartApplication();
        }
        /// <summary>
        /// The args array is ignored; only the view is stored.
        /// </summary>
        public void Attach(IMainView view, object[] args)
        {
            View = view;
        }
    }
}
