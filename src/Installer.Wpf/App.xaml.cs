/*
 * Sets up the Autofac container when the application starts and then creates the main window from
 * it. The installer helper service is registered as one shared instance, while the window and the
 * presenter are registered per resolve. The container is kept in a static field so other code can
 * resolve from it.
 */
using Autofac;
using Installer.Core;
using Installer.Core.Contracts;

namespace Installer
{
    internal class WpfAutofacModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MainPresenter>().AsSelf();
            builder.RegisterType<InstallHelperService>().As<IInstallHelperService>().SingleInstance();
        }
    }
    public partial class App : System.Windows.Application
    {
        public static IContainer Container;
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            ContainerBuilder builder = new ContainerBuilder();
            builder.RegisterType<MainWindow>().AsSelf();
            builder.RegisterModule(new WpfAutofacModule()); 
            // The container must be stored before MainWindow is resolved, because MainWindow's
            // constructor reads App.Container to get its presenter and would find it null
            // otherwise.
            Container = builder.Build();
           
            using (ILifetimeScope scope = Container.BeginLifetimeScope())
            {
                scope.Resolve<MainWindow>();
            }
        }
    }
}
