/*
 * Callbacks the presenter uses to show progress and to report each outcome as a success flag with
 * a message.
 */
namespace Installer.Core.Contracts
{
    public interface IMainView : IView
    {
        void CheckNewVersions(bool success, string info);
        void DownloadApplication(bool success, string info);
        void UpdateApplication(bool success, string info);
        void UpdatingApp();
        void DownloadingApp();
    }
}
