/*
 * Declares an empty interface that asks nothing of the views implementing it.
 */
namespace Installer.Core.Contracts
{
    public interface IView
    {
    }
}
