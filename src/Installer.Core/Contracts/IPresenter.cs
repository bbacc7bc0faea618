/*
 * Lets a presenter be bound to the view it drives.
 */
using System;

namespace Installer.Core.Contracts
{
    public interface IPresenter<in T>
    {
        void Attach(T view, Object[] args);
    }
}
