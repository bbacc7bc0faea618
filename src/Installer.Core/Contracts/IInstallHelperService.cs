/*
 * Contract for the installer's work: checking the local install and its version file, comparing it
 * with the server, downloading or updating, fetching config and launching.
 */
using System;
using System.Threading.Tasks;

namespace Installer.Core.Contracts
{
   public interface IInstallHelperService
    {
        bool IsLocalAppExists();
        Task<(bool, string)> DownloadApplicationAsync();
        Tuple<bool,string> CheckLocalVersionControlFile();
        Task<bool?> CheckVersionsEqualityAsync();
        Task<(bool,string)> UpdateApplicationAsync();
        Task GetConfigAsync();
        void StartApplication();

    }
}
