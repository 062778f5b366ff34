/*
 * Checks that SwatIniFile edits a file in place, keeping comments, blank lines and untouched keys
 * through a save. It also checks that a repeated section fails the load, while a repeated key only
 * fails the single-value indexer.
 */
using System;
using System.IO;
using Xunit;

namespace S4Launcher.Tests {
    public sealed class SwatIniFileTests : IDisposable {
        private readonly string file=Path.GetTempFileName();

        [Fact]
        public void ChangesAreSavedAndCommentsAndOtherKeysKept() {
            File.WriteAllText(file,"; top comment\n[Engine.Engine]\nLanguage=int\n; about downloads\n\n[IpDrv.TcpNetDriver]\nAllowDownloads=False\nMaxClientRate=10000\n; end\n");
            var ini=new SwatIniFile(file);
            ini["IpDrv.TcpNetDriver"]["AllowDownloads"]="True";
            ini["Engine.Engine"]["Region"]="eu";
            ini.Save();

            var saved=new SwatIniFile(file);
            Assert.Equal("True",saved["IpDrv.TcpNetDriver"]["AllowDownloads"]);
            Assert.Equal("10000",saved["IpDrv.TcpNetDriver"]["MaxClientRate"]);
            Assert.Equal("eu",saved["Engine.Engine"]["Region"]);
            // Region lands right after Language, before the comment and blank line that lead into
            // the next section. Line ends are turned into \n before comparing, since the saved
            // file may use the platform's newline.
            Assert.Equal("; top comment\n[Engine.Engine]\nLanguage=int\nRegion=eu\n; about downloads\n\n[IpDrv.TcpNetDriver]\nAllowDownloads=True\nMaxClientRate=10000\n; end\n",
                File.ReadAllText(file).Replace(Environment.NewLine,"\n"));
        }

        [Fact]
        public void DuplicateSectionsAndKeysAreRefused() {
            File.WriteAllText(file,"[A]\nx=1\n[A]\ny=2\n");
            Assert.Throws<FileFormatException>(() => new SwatIniFile(file));

            File.WriteAllText(file,"[A]\nx=1\nx=2\n");
            var ini=new SwatIniFile(file);
            Assert.Throws<ArgumentException>(() => ini["A"]["x"]);
            // Get returns every value of the key, in file order.
            Assert.Equal(new[] { "1","2" },ini["A"].Get("x"));
        }

        public void Dispose() {
            File.Delete(file);
        }
    }
}
