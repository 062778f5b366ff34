using System.IO;

namespace S4Launcher.Model {
    /// <summary>
    /// SWAT 4 Installation directory.
    /// </summary>
    public class InstallDir {
        /// <summary>
        /// Directory path.  Contains the "System" subdirectory.
        /// </summary>
        public readonly string directory;
        /// <summary>
        /// Mod name
        /// </summary>
        public readonly string name;
        /// <summary>
        /// Public version or Changelist number if Public version is not present.
        /// </summary>
        public readonly string version;
        /// <summary>
        /// TSS mod is installed
        /// </summary>
        public readonly bool tss;
        /// <summary>
        /// EXE file path
        /// </summary>
        public readonly string exe;


        /// <summary>
        /// Throws DirectoryNotFoundException or FileNotFoundException when a required part is
        /// missing; SelectSwatInstallPath treats only these as "not an install".
        /// </summary>
        public InstallDir(string directory) {
            this.directory=DirectoryRequireExist(directory);
            string sd=DirectoryRequireExist(Path.Combine(directory,"System"));
            var iniFile=new SwatIniFile(FileRequireExist(Path.Combine(sd,"Version.ini")));
            // Quotes are removed before whitespace, so "\" Mod \"" becomes "Mod".
            name=iniFile["Version"]["ModName"].Trim('"').Trim();
            // PublicVersion wins; ChangeNumber is used only when it is absent.
            version=iniFile["Version"]["PublicVersion"] ?? iniFile["Version"]["ChangeNumber"];
            // Swat4X.int marks TSS; without it Swat4.int is required.
            tss=File.Exists(Path.Combine(sd,"Swat4X.int"));
            if(!tss) {
                FileRequireExist(Path.Combine(sd,"Swat4.int"));
            }
            exe=Path.Combine(sd,tss ? "Swat4X.exe" : "Swat4.exe");
            if(!File.Exists(exe)) { // TMC
                // Falls back to a sibling under the parent, e.g. for directory X\Mod and no TSS:
                // X\Content\System\Swat4.exe.
                exe=Path.Combine(Path.GetDirectoryName(directory),tss ? "ContentExpansion" : "Content","System",tss ? "Swat4X.exe" : "Swat4.exe");
            }
            // Throws when neither location holds the executable.
            FileRequireExist(exe);
        }


        /// <summary>
        /// Name "Mod", version "1.1", folder "Dir" gives "Mod v1.1 (Dir)".
        /// </summary>
        public override string ToString() {
            return name+" v"+version+" ("+Path.GetFileName(directory)+")";
        }


        /// <summary>
        /// Returns the path so a check can wrap an argument inline.
        /// </summary>
        private string DirectoryRequireExist(string path) {
            if(!Directory.Exists(path)) {
                throw new DirectoryNotFoundException();
            }
            return path;
        }


        private string FileRequireExist(string path) {
            if(!File.Exists(path)) {
                throw new FileNotFoundException();
            }
            return path;
        }
    }
}
