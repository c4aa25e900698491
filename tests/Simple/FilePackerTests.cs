/*
 * Packs a directory tree and a text entry into one file with FilePacker, reopens it, and unpacks
 * entries to a stream, to text and to a directory. File entries are keyed by their path relative
 * to the packed directory. Content added before Dispose, or before an undisposed packer is
 * finalized, can be read after reopening. A repeated key is refused and the first entry is left
 * unchanged.
 */
using System;
using System.IO;
using Simple.IO;
using Xunit;

namespace Tests.Simple
{
    /// <summary>S7：打包目录和文本，重新打开后解包。</summary>
    public class FilePackerTests
    {
        [Fact]
        public void PackDirectoryAndTextThenReopen()
        {
            using (var dir = new TempDir())
            {
                var src = Path.Combine(dir.Path, "src");
                Directory.CreateDirectory(Path.Combine(src, "sub"));
                File.WriteAllText(Path.Combine(src, "a.txt"), "AAA");
                // This file is 5000 bytes and has the same name as the top-level a.txt, so keys
                // must keep the sub folder to stay distinct.
                File.WriteAllText(Path.Combine(src, "sub", "a.txt"), new string('b', 5000));
                var pack = dir.File("p.simp");

                using (var p = new FilePacker(pack))
                {
                    // Adding the directory stores a.txt and sub/a.txt under paths relative to src.
                    p.AddFile(src);
                    p.AddText("note", "你好");
                }

                using (var p = new FilePacker(pack))
                {
                    // Two files plus the note make three entries.
                    Assert.Equal(3, p.FileDictionary.Count);
                    Assert.Equal("你好", p.UnPackText("note"));
                    var ms = new MemoryStream();
                    p.UnPack(Path.Combine("sub", "a.txt"), ms);
                    Assert.Equal(5000, ms.Length);
                    // An entry added after reopening is also written out by the UnPack(outDir)
                    // call that follows.
                    p.AddText("more", "x");
                    var outDir = Path.Combine(dir.Path, "out");
                    // Unpacking to a directory writes every entry and recreates the sub folder for
                    // the nested key.
                    p.UnPack(outDir);
                    Assert.Equal("AAA", File.ReadAllText(Path.Combine(outDir, "a.txt")));
                    Assert.Equal(new string('b', 5000), File.ReadAllText(Path.Combine(outDir, "sub", "a.txt")));
                    Assert.Equal("x", File.ReadAllText(Path.Combine(outDir, "more")));
                }

                var empty = dir.File("e.simp");
                // A pack disposed with no entries still reopens, with an empty dictionary.
                new FilePacker(empty).Dispose();
                using (var p = new FilePacker(empty))
                    Assert.Equal(0, p.FileDictionary.Count);
            }
        }

        /// <summary>
        /// Creates a packer and drops it without Dispose. This happens in a separate method so that
        /// no local variable keeps it reachable when GC.Collect runs.
        /// </summary>
        static void AddAndDrop(string file)
        {
            new FilePacker(file).AddText("k", "1");
        }

        [Fact]
        public void UndisposedPackIsFinalized()
        {
            using (var dir = new TempDir())
            {
                AddAndDrop(dir.File("u.simp"));
                GC.Collect();
                // Waiting for pending finalizers ensures the dropped packer's finalizer has run
                // before the file is reopened.
                GC.WaitForPendingFinalizers();
                using (var p = new FilePacker(dir.File("u.simp")))
                    Assert.Equal("1", p.UnPackText("k"));
            }
        }

        [Fact]
        public void RepeatedKeyIsRefused()
        {
            // A packer backed by a MemoryStream works without any file.
            using (var p = new FilePacker(new MemoryStream()))
            {
                p.AddText("k", "1");
                var ex = Assert.Throws<Exception>(() => p.AddText("k", "2"));
                Assert.Equal("已存在相同文件键值！", ex.Message);
                // The refused second add leaves the original value in place.
                Assert.Equal("1", p.UnPackText("k"));
            }
        }
    }
}
