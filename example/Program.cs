using System;
using System.Collections;
using System.Configuration.Install;

namespace CreateInstallerShortcuts
{
    /// <summary>
    /// Does the setup's part: hands the custom action each /Name=Value argument as a parameter,
    /// then runs Uninstall for /u, else Install and Commit, or Rollback when Install fails.
    /// </summary>
    class Program
    {
        static void Main(string[] args) {
            InstallerShortcutsCustomAction action = new InstallerShortcutsCustomAction();
            action.Context = new InstallContext();
            foreach (string arg in args) {
                string[] pair = arg.TrimStart('/').Split(new[] { '=' }, 2);
                if (pair.Length == 2) {
                    action.Context.Parameters[pair[0]] = pair[1];
                }
            }

            if (Array.IndexOf(args, "/u") >= 0) {
                action.Uninstall(null);
                Console.WriteLine("Uninstalled the shortcuts.");
                return;
            }

            IDictionary state = new Hashtable();
            try {
                action.Install(state);
            } catch {
                action.Rollback(state);
                Console.WriteLine("Install failed and was rolled back.");
                throw;
            }
            action.Commit(state);
            Console.WriteLine("Installed the shortcuts.");
        }
    }
}
