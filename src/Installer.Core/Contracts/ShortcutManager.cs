/*
 * Creates a Windows .lnk shortcut in the desktop, all-users desktop or Start menu folder through a
 * late-bound COM shell object. The enum value becomes a special-folder name, the object resolves
 * that name to a path, and a shortcut to the given executable is saved there.
 */
using System;
using System.IO;

namespace Installer.Core.Contracts
{
    public enum ShortcutLocation
    {
        DESKTOP,
        COMMON_DESKTOP,
        START_MENU
    }
    public class ShortcutManager
    {
        public static void CreateShortcut(string linkName, string apppath
        , string iconpath, ShortcutLocation location)
        {
            // Typed as object because it is passed by reference to the COM Item call. Unknown enum
            // values fall back to the desktop.
            object shortcutLocation = null;
            switch (location)
            {
                case ShortcutLocation.DESKTOP:
                    shortcutLocation = "Desktop";
                    break;
                case ShortcutLocation.START_MENU:
                    shortcutLocation = "StartMenu";
                    break;
                case ShortcutLocation.COMMON_DESKTOP:
                    shortcutLocation = "AllUsersDesktop";
                    break;
                default:
                    shortcutLocation = "Desktop";
                    break;
            }
            var t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));

            dynamic shell = Activator.CreateInstance(t);
            {
                var lnkPath = Path.Combine((string)shell.SpecialFolders.Item(ref shortcutLocation), $"{linkName}.lnk");
                dynamic shortcut = shell.CreateShortcut(lnkPath);
                shortcut.Description = linkName;
                if (iconpath != null)
                    shortcut.IconLocation = iconpath;
                // The shortcut starts in the executable's own folder.
                shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(apppath);            
                shortcut.TargetPath = apppath;
                shortcut.Save();
            }

        }
    }
}
