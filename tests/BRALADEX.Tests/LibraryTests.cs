using Library.Helper;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BRALADEX.Tests
{
    public class FileHelperTests
    {
        [Fact]
        public void WriteAllTextSafeWritesABareFileName()
        {
            const string name = "LibraryTests-bare.txt";
            try
            {
                FileHelper.WriteAllTextSafe(name, "ok");
                Assert.Equal("ok", File.ReadAllText(name));
            }
            finally
            {
                File.Delete(name);
            }
        }

        [Fact]
        public async Task ReplaceAsyncKeepsTheOldFileAsTheBackup()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string source = Path.Combine(dir, "new"), dest = Path.Combine(dir, "dest"), backup = Path.Combine(dir, "dest.bak");
            File.WriteAllText(source, "new");
            File.WriteAllText(dest, "old");
            await FileHelper.ReplaceAsync(source, dest, backup);
            Assert.Equal("new", File.ReadAllText(dest));
            Assert.Equal("old", File.ReadAllText(backup));
            Directory.Delete(dir, true);
        }
    }
}
