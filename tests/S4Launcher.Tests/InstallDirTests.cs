/*
 * Builds throwaway install folders under a fresh temporary directory and checks how InstallDir
 * reads them. It covers name and version from System/Version.ini, the TSS flag, which exe is
 * picked, and the exceptions for folders that aren't installs. xUnit creates the class once per
 * test, so each test gets its own root, and Dispose deletes it recursively.
 */
using System;
using System.IO;
using S4Launcher.Model;
using Xunit;

namespace S4Launcher.Tests {
    public sealed class InstallDirTests : IDisposable {
        private readonly string root=Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Creates name/System with the given Version.ini text and an empty file for each extra
        /// name. It returns the mod folder, not its System folder, because that is what InstallDir
        /// is given.
        /// </summary>
        private string Mod(string name,string versionIni,params string[] systemFiles) {
            string system=Directory.CreateDirectory(Path.Combine(root,name,"System")).FullName;
            File.WriteAllText(Path.Combine(system,"Version.ini"),versionIni);
            foreach(string file in systemFiles) {
                File.WriteAllText(Path.Combine(system,file),"");
            }
            return Path.Combine(root,name);
        }

        [Fact]
        public void ModFolderGivesNameVersionTssAndOwnExe() {
            // ModName is quoted with spaces and comes back as SEF, and PublicVersion wins over
            // ChangeNumber when both are present.
            var dir=new InstallDir(Mod("SEF","[Version]\nModName=\" SEF \"\nPublicVersion=7.0\nChangeNumber=123\n","Swat4X.int","Swat4X.exe"));

            Assert.Equal("SEF",dir.name);
            Assert.Equal("7.0",dir.version);
            Assert.True(dir.tss);
            Assert.Equal(Path.Combine(root,"SEF","System","Swat4X.exe"),dir.exe);
            Assert.Equal("SEF v7.0 (SEF)",dir.ToString());
        }

        [Fact]
        public void ModWithoutOwnExeFallsBackToContentAndChangeNumber() {
            // The sibling Content folder with its exe is made first, so the mod without an exe of
            // its own has one to fall back to.
            Mod("Content","[Version]\nModName=SWAT 4\nChangeNumber=1\n","Swat4.int","Swat4.exe");
            var dir=new InstallDir(Mod("Mod","[Version]\nModName=Mod\nChangeNumber=42\n","Swat4.int"));

            Assert.Equal("42",dir.version);
            Assert.False(dir.tss);
            Assert.Equal(Path.Combine(root,"Content","System","Swat4.exe"),dir.exe);
        }

        [Fact]
        public void FolderThatIsNoInstallIsRejected() {
            string noVersion=Directory.CreateDirectory(Path.Combine(root,"Empty","System")).FullName;
            Assert.Throws<FileNotFoundException>(() => new InstallDir(Path.GetDirectoryName(noVersion)));
            Assert.Throws<DirectoryNotFoundException>(() => new InstallDir(Directory.CreateDirectory(Path.Combine(root,"NoSystem")).FullName));
            // Swat4.int is required without TSS, and the exe must be somewhere.
            Assert.Throws<FileNotFoundException>(() => new InstallDir(Mod("NoInt","[Version]\nModName=A\nChangeNumber=1\n","Swat4.exe")));
            Assert.Throws<FileNotFoundException>(() => new InstallDir(Mod("NoExe","[Version]\nModName=A\nChangeNumber=1\n","Swat4.int")));
        }

        public void Dispose() {
            Directory.Delete(root,true);
        }
    }
}
