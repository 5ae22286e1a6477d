/*
 * Drives the shortcut custom action the way the setup does and checks the result on disk.
 * WSH_SPECIAL_FOLDERS points the stub shell at a fresh temp folder, so each shortcut becomes a
 * small text file that a test can read line by line. Installed fills Context.Parameters, then
 * calls Install and Commit, and Shortcut builds the expected paths under that folder. The
 * uninstall tests also start real processes to check that Uninstall stops them.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CreateInstallerShortcuts.Tests
{
    // One class, so the tests that set WSH_SPECIAL_FOLDERS never run at the same time.
    public class InstallerShortcutsCustomActionTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own random profile and
        /// install folders.
        /// </summary>
        readonly string profile = NewFolder();
        readonly string installDir = NewFolder();

        public InstallerShortcutsCustomActionTests() {
            // The stub reads this variable on every special-folder lookup, so Desktop and Programs
            // resolve under profile.
            Environment.SetEnvironmentVariable("WSH_SPECIAL_FOLDERS", profile);
            // With this file present, a help shortcut is expected; the skip test deletes it first.
            File.WriteAllText(Path.Combine(installDir, "Manual.chm"), "help");
        }

        static string NewFolder() {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        // As the setup does: a Context whose Parameters it fills, then Install and Commit.
        InstallerShortcutsCustomAction Installed(string desktopShortcut = null, string shortCutPath = "Acme/Tools") {
            InstallerShortcutsCustomAction action = new InstallerShortcutsCustomAction();
            action.Context = new InstallContext();
            action.Context.Parameters["assemblypath"] = Path.Combine(installDir, "CreateInstallerShortcuts.dll");
            action.Context.Parameters["ShortCutPath"] = shortCutPath;
            action.Context.Parameters["ShortCutCaption"] = "Control";
            action.Context.Parameters["ShortCutIcon"] = "app.ico";
            action.Context.Parameters["HELPFILE"] = "Manual.chm";
            // Null leaves DESKTOP_SHORTCUT unset, while "" passes it as empty, which the skip test
            // expects to suppress the desktop shortcut.
            if (desktopShortcut != null) {
                action.Context.Parameters["DESKTOP_SHORTCUT"] = desktopShortcut;
            }
            // Install and Commit share one state dictionary.
            IDictionary state = new Hashtable();
            action.Install(state);
            action.Commit(state);
            return action;
        }

        string Shortcut(params string[] parts) {
            // For example, ("Programs", "Acme", "Tools", "Control.lnk") gives
            // profile/Programs/Acme/Tools/Control.lnk.
            return Path.Combine(profile, Path.Combine(parts));
        }

        [Fact]
        public void Install_CreatesDesktopStartMenuAndHelpShortcuts() {
            Installed();

            string app = "TargetPath=" + Path.Combine(installDir, "PriviriaControl.exe");
            // The expected icon path joins with a backslash, not the platform separator.
            string icon = "IconLocation=" + installDir + "\\app.ico";
            Assert.Equal(new[] { app, "Description=Control", icon },
                File.ReadAllLines(Shortcut("Desktop", "Control.lnk")));
            // The Start Menu shortcut is expected with an empty Description, unlike the desktop
            // one.
            Assert.Equal(new[] { app, "Description=", icon },
                File.ReadAllLines(Shortcut("Programs", "Acme", "Tools", "Control.lnk")));
            // Only the target line of the help shortcut is checked.
            Assert.Equal("TargetPath=" + Path.Combine(installDir, "Manual.chm"),
                File.ReadAllLines(Shortcut("Programs", "Acme", "Tools", "Manual.chm.lnk"))[0]);
        }

        [Fact]
        public void Install_SkipsDesktopShortcutPassedEmptyAndAbsentHelpFile() {
            File.Delete(Path.Combine(installDir, "Manual.chm"));

            Installed("");

            Assert.False(File.Exists(Shortcut("Desktop", "Control.lnk")));
            Assert.False(File.Exists(Shortcut("Programs", "Acme", "Tools", "Manual.chm.lnk")));
            Assert.True(File.Exists(Shortcut("Programs", "Acme", "Tools", "Control.lnk")));
        }

        // A program named PriviriaControl that runs until it is killed.
        Process StartPriviriaControl() {
            string program = Path.Combine(installDir, "PriviriaControl");
            if (!File.Exists(program)) {
                // The copy runs under the name PriviriaControl and sleeps for the given 600
                // seconds, so only killing it ends it early.
                File.Copy("/bin/sleep", program);
            }
            return Process.Start(program, "600");
        }

        [Fact]
        public void Uninstall_StopsEveryInstanceAndRemovesShortcutsAndEmptiedFolders() {
            Process[] running = { StartPriviriaControl(), StartPriviriaControl() };
            // A three-level path checks that each emptied level is removed, up to but not
            // including Programs.
            InstallerShortcutsCustomAction action = Installed(shortCutPath: "Acme/Suite/Tools");

            action.Uninstall(null);

            // WaitForExit returns true only if the process ended within 10 seconds.
            Assert.All(running, process => Assert.True(process.WaitForExit(10000)));
            Assert.False(File.Exists(Shortcut("Desktop", "Control.lnk")));
            Assert.False(Directory.Exists(Shortcut("Programs", "Acme")));
            Assert.True(Directory.Exists(Shortcut("Programs")));
        }

        [Fact]
        public void Uninstall_KeepsFolderThatStillHoldsFilesAndRunsAgainWithoutError() {
            InstallerShortcutsCustomAction action = Installed();
            // This extra file keeps Acme non-empty, so only Tools may go.
            File.WriteAllText(Shortcut("Programs", "Acme", "Other.lnk"), "other");

            action.Uninstall(null);
            // The second call runs with the shortcuts already gone and must not throw.
            action.Uninstall(null);

            Assert.False(Directory.Exists(Shortcut("Programs", "Acme", "Tools")));
            Assert.True(File.Exists(Shortcut("Programs", "Acme", "Other.lnk")));
        }
    }
}
