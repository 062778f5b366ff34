/*
 * Checks Tools.IsLowGPUMemWarn and Tools.ToggleLowGPUMemWarn on a zero-filled temporary file with
 * the six original bytes copied to offset 0x10B5F. IsLowGPUMemWarn reports true for the original
 * bytes, false once patched, and null when it finds neither or can't read the file.
 * ToggleLowGPUMemWarn returns whether it wrote.
 */
using System;
using System.IO;
using Xunit;

namespace S4Launcher.Tests {
    /// <summary>
    /// The exe patch behind the Low Video Card Memory Warning toggle.
    /// </summary>
    public sealed class ToolsTests : IDisposable {
        private static readonly byte[] original={ 0x0F,0x85,0x5C,0x01,0x00,0x00 };
        private readonly string exe=Path.GetTempFileName();

        [Fact]
        public void ToggleLowGPUMemWarnPatchesTheExeAndBack() {
            byte[] content=new byte[0x11000];
            original.CopyTo(content,0x10B5F);
            File.WriteAllBytes(exe,content);

            Assert.True(Tools.IsLowGPUMemWarn(exe));
            Assert.True(Tools.ToggleLowGPUMemWarn(exe));
            Assert.False(Tools.IsLowGPUMemWarn(exe));
            // The slice 0x10B5F..0x10B65 covers exactly the six patched bytes, and toggling a
            // second time must restore the file byte for byte.
            Assert.Equal(new byte[] { 0xE9,0x5D,0x01,0x00,0x00,0x00 },File.ReadAllBytes(exe)[0x10B5F..0x10B65]);
            Assert.True(Tools.ToggleLowGPUMemWarn(exe));
            Assert.Equal(content,File.ReadAllBytes(exe));
        }

        [Fact]
        public void ExeWithoutThePatternIsLeftAlone() {
            byte[] content=new byte[0x11000];
            File.WriteAllBytes(exe,content);

            Assert.Null(Tools.IsLowGPUMemWarn(exe));
            Assert.False(Tools.ToggleLowGPUMemWarn(exe));
            Assert.Equal(content,File.ReadAllBytes(exe));
        }

        [Fact]
        public void ExeOpenElsewhereIsReadButNotPatched() {
            byte[] content=new byte[0x11000];
            original.CopyTo(content,0x10B5F);
            File.WriteAllBytes(exe,content);

            // FileShare.Read lets the check read but refuses the write the toggle needs, so the
            // toggle reports false. FileShare.None blocks reading as well, which gives null.
            using(new FileStream(exe,FileMode.Open,FileAccess.Read,FileShare.Read)) {
                Assert.True(Tools.IsLowGPUMemWarn(exe));
                Assert.False(Tools.ToggleLowGPUMemWarn(exe));
            }
            using(new FileStream(exe,FileMode.Open,FileAccess.Read,FileShare.None)) {
                Assert.Null(Tools.IsLowGPUMemWarn(exe));
            }
            Assert.Equal(content,File.ReadAllBytes(exe));
        }

        public void Dispose() {
            File.Delete(exe);
        }
    }
}
