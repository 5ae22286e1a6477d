// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary), a COM library that only
// Windows has. Special folders lie under the folder that WSH_SPECIAL_FOLDERS names (the user's home
// folder when it is unset); a shortcut is saved as text lines TargetPath=, Description=, IconLocation=.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshCollection
    {
        object Item(ref object Index);
    }

    public interface IWshShortcut
    {
        string Description { get; set; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public IWshCollection SpecialFolders { get; } = new SpecialFolderCollection();

        public object CreateShortcut(string PathLink) {
            return new WshShortcut(PathLink);
        }

        class SpecialFolderCollection : IWshCollection
        {
            // Windows' special folders always exist, so the folder is made when it is missing.
            public object Item(ref object Index) {
                string root = Environment.GetEnvironmentVariable("WSH_SPECIAL_FOLDERS")
                    ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Directory.CreateDirectory(Path.Combine(root, (string)Index)).FullName;
            }
        }

        class WshShortcut : IWshShortcut
        {
            readonly string pathLink;

            public WshShortcut(string pathLink) {
                this.pathLink = pathLink;
            }

            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }

            public void Save() {
                File.WriteAllLines(pathLink, new[] {
                    "TargetPath=" + TargetPath, "Description=" + Description, "IconLocation=" + IconLocation });
            }
        }
    }
}
