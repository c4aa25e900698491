/*
 * Gives each test its own uniquely named directory under the system temp path and deletes it, with
 * all its contents, on Dispose.
 */
using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// 每个用例自己的临时目录，用完删除。
    /// </summary>
    sealed class TempDir : IDisposable
    {
        public TempDir()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string File(string name) { return System.IO.Path.Combine(Path, name); }

        public void Dispose()
        {
            // Errors from the delete, such as a file still held open, are swallowed so that
            // disposal never throws.
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
