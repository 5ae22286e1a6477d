/*
 * Installer custom action that creates and removes Windows shortcuts to PriviriaControl.exe and to
 * a help file, using the WSH shell object to find the Desktop and Programs special folders.
 * Install makes an optional desktop shortcut, a Programs shortcut inside the ShortCutPath
 * subfolder, and a help shortcut when that file sits beside the installer assembly. Uninstall
 * stops running PriviriaControl processes, deletes the three shortcuts and then prunes the emptied
 * ShortCutPath folders. The path properties are rebuilt from Context.Parameters on every read, so
 * Install and Uninstall need the same parameters for the paths to match.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Linq;
using System.Security.Permissions;
using IWshRuntimeLibrary;
using System.IO;
using System.Diagnostics;

namespace CreateInstallerShortcuts
{
    /// <summary>
    /// The custom action class that gets loaded at install time
    /// </summary>
    [RunInstaller(true)]
    public class InstallerShortcutsCustomAction : Installer
    {
        /// <summary>
        /// Custom Action variables passed
        /// in from the installer.
        /// </summary>
        const string DesktopShortcutParam = "DESKTOP_SHORTCUT";
        /// <summary>
        /// Both tests must pass, so only the exact value "1" selects the all-users folders; "true"
        /// or "yes" alone fall back to the per-user ones.
        /// </summary>
        const string AllUsersParam = "ALLUSERS";
        const string HelpFile = "HELPFILE";
        const string ShortcutIcon = "ShortCutIcon";
        const string ShortcutCaption = "ShortCutCaption";

        /// <summary>
        /// For ShortCutCaption "App" this yields "&lt;Desktop&gt;\App.lnk".
        /// </summary>
        string DesktopShortCut {
            get { 
                WshShell shell = new WshShell();
                object folder = (Context.IsParameterTrue(AllUsersParam)) && (Context.Parameters[AllUsersParam] == "1") ? "AllUsersDesktop" : "Desktop";
                return (string)shell.SpecialFolders.Item(
                        ref folder) + "\\" + Context.Parameters[ShortcutCaption] + ".lnk";
            }
        }

        /// <summary>
        /// For ShortCutPath "A\B" and caption "App" this yields "&lt;Programs&gt;\A\B\App.lnk";
        /// Uninstall's folder pruning depends on this layout.
        /// </summary>
        string ProgramsShortCut {
            get {
                WshShell shell = new WshShell();
                object folder = (Context.IsParameterTrue(AllUsersParam)) && (Context.Parameters[AllUsersParam] == "1") ? "AllUsersPrograms" : "Programs";

                return (string)shell.SpecialFolders.Item(
                        ref folder) + "\\" + Context.Parameters["ShortCutPath"] + "\\" + Context.Parameters[ShortcutCaption] + ".lnk";
            }
        }

        string StartMenuPath {
            get {
                WshShell shell = new WshShell();
                object folder = (Context.IsParameterTrue(AllUsersParam)) && (Context.Parameters[AllUsersParam] == "1") ? "AllUsersPrograms" : "Programs";
                return (string)shell.SpecialFolders.Item(ref folder);
            }
        }

        /// <summary>
        /// The link is named after the HELPFILE value plus ".lnk", so "Help.chm" gives
        /// "&lt;Programs&gt;\A\B\Help.chm.lnk".
        /// </summary>
        string HelpFileShortCut {
            get {
                WshShell shell = new WshShell();
                object folder = (Context.IsParameterTrue(AllUsersParam)) && (Context.Parameters[AllUsersParam] == "1") ? "AllUsersPrograms" : "Programs";
                return (string)shell.SpecialFolders.Item(
                        ref folder) + "\\" + Context.Parameters["ShortCutPath"] + "\\" + Context.Parameters[HelpFile] + ".lnk";
            }
        }

        // override Install from System.Configuration.Install.Installer
        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);

            // A missing DESKTOP_SHORTCUT key gives null, which differs from the empty string, so
            // the desktop shortcut is then created as well.
            bool createDesktopIcon = Context.Parameters[DesktopShortcutParam] != string.Empty;

            // One shell instance is shared by all three shortcut creators.
            WshShell shell = new WshShell();

            if (createDesktopIcon) {
                CreateDesktopShortcut(shell);
            }
            // The Programs shortcut is made on every install; its subfolders are created first if
            // needed.
            CreateStartMenuAppShortcut(shell);

            CreateStartMenuHelpFileShortcut(shell);
        }

        // override Uninstall from System.Configuration.Install.Installer
        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState) {
            // Every process named PriviriaControl is killed and waited for, so that none keeps
            // running or holds its files once the uninstall goes on.
            if (IsPriviriaRunning()) {
                Process[] procs = Process.GetProcessesByName("PriviriaControl");
                foreach (Process proc in procs) {
                    proc.Kill();
                    proc.WaitForExit();
                }
            }
            // Base uninstall runs only after the processes are gone.
            base.Uninstall(savedState);

            // DeleteShortCut skips files that are absent, so a desktop shortcut never created
            // causes no error.
            DeleteShortCut(DesktopShortCut);
            DeleteShortCut(ProgramsShortCut);
            DeleteShortCut(HelpFileShortCut);

            string shortCutPath = Context.Parameters["ShortCutPath"];
            // ShortCutPath must be present, since Split is called before the try; "A\B" splits
            // into ["A", "B"].
            string[] segments = shortCutPath.Split(Path.DirectorySeparatorChar);
            try {
                // Starts at the deepest folder, "<Programs>\A\B". Directory.Delete is not
                // recursive, so it throws IOException if anything else remains there.
                string remainder = Path.GetDirectoryName(ProgramsShortCut);
                if (Directory.Exists(remainder)) {
                    Directory.Delete(remainder);
                }
                // Walks ShortCutPath from its deepest segment upward, one parent folder for each
                // segment above it, so the Programs folder itself is never removed. Deletion
                // stops at the first folder that is not empty, because Directory.Delete throws
                // IOException and the catch ends the loop.
                foreach (var part in segments.Skip(1).Reverse()) {
                    // With segments ["A", "B"], Skip(1) leaves one item, so one step moves up to
                    // "<Programs>\A" and tries to delete it.
                    string parent = remainder = Path.GetDirectoryName(remainder);
                    if (Directory.Exists(parent)) { 
                        Directory.Delete(parent);
                    }
                }
            } catch (IOException) {
            }
        }
            

        // override Rollback from System.Configuration.Install.Installer
        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            // Adds nothing to the base rollback; shortcuts already written by Install are not
            // removed here.
            base.Rollback(savedState);
        }

        // override Commit from System.Configuration.Install.Installer
        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        /// <summary>
        /// Looks only at processes on the local machine whose name matches exactly.
        /// </summary>
        bool IsPriviriaRunning() {
            return Process.GetProcessesByName("PriviriaControl").Length > 0;
        }

        void DeleteShortCut(string shortcut) {
            if (File.Exists(shortcut)) {
                File.Delete(shortcut);
            }
        }

        void CreateDesktopShortcut(WshShell shell) { 
            // assemblypath is the path of this installer assembly; its folder is taken as the
            // folder holding PriviriaControl.exe.
            string installDir = Context.Parameters["assemblypath"];
            // The shortcuts target files in the folder of the installer assembly.
            string installDirOnly = Path.GetDirectoryName(installDir);
            string targetFile = Path.Combine(installDirOnly, "PriviriaControl.exe");
            // The shortcut is only written to disk when Save is called.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(DesktopShortCut);
            shortcut.Description = Context.Parameters[ShortcutCaption];
            if (!string.IsNullOrEmpty(Context.Parameters[ShortcutIcon])) {
                // The icon file name is taken relative to the install folder.
                shortcut.IconLocation = installDirOnly + "\\" + Context.Parameters[ShortcutIcon];
            }
            shortcut.TargetPath = targetFile;
            shortcut.Save();
        }

        void CreateStartMenuAppShortcut(WshShell shell) { 
            string installDir = Context.Parameters["assemblypath"];
            string installDirOnly = Path.GetDirectoryName(installDir);
            string targetFile = Path.Combine(installDirOnly, "PriviriaControl.exe");

            // CreateDirectory also makes any missing parent folders, such as "A" for "A\B".
            if (!Directory.Exists(Path.GetDirectoryName(ProgramsShortCut))) {
                Directory.CreateDirectory(Path.GetDirectoryName(ProgramsShortCut));
            }

            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(ProgramsShortCut);
            shortcut.TargetPath = targetFile;
            if (!string.IsNullOrEmpty(Context.Parameters[ShortcutIcon]))
                shortcut.IconLocation = installDirOnly + "\\" + Context.Parameters[ShortcutIcon];
            shortcut.Save();
        }


        void CreateStartMenuHelpFileShortcut(WshShell shell) {
            string installDir = Context.Parameters["assemblypath"];
            string installDirOnly = Path.GetDirectoryName(installDir);
            // The help shortcut is made only when HELPFILE names a file that exists in the install
            // folder.
            string targetFile = Path.Combine(installDirOnly, Context.Parameters[HelpFile]);
            if (File.Exists(targetFile)) {
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(HelpFileShortCut);
                shortcut.TargetPath = targetFile;
                shortcut.Save();
            }
        }

    }
}
