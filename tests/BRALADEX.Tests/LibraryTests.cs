/*
 * Checks FileHelper's writing and backup-keeping replacement on real files, and that a toast form
 * shows its whole message. The toast test runs on UiThread and pumps messages until the toast
 * disposes of itself.
 */
using Library.Helper;
using Library.View;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BRALADEX.Tests
{
    public class FileHelperTests
    {
        [Fact]
        public void WriteAllTextSafeWritesABareFileName()
        {
            // A name without a directory resolves against the current directory. The finally block
            // removes the file even when the assertion fails.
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
            // After the call, dest holds the source's text and backup holds dest's former text.
            await FileHelper.ReplaceAsync(source, dest, backup);
            Assert.Equal("new", File.ReadAllText(dest));
            Assert.Equal("old", File.ReadAllText(backup));
            Directory.Delete(dir, true);
        }
    }

    public class ToastTests
    {
        [Fact]
        public void ToastShowsTheWholeMessage() => UiThread.Run(() =>
        {
            using (var owner = new Form())
            {
                owner.Show();
                ToastEx.Toast(owner, "Test in Progress", ToastType.Warning, 0.1);
                // The toast is taken to be the last form in Application.OpenForms.
                var toast = Application.OpenForms.Cast<Form>().Last();
                var label = toast.Controls.OfType<Label>().Single();
                // The label must lie fully inside the toast's width, so no part of the message is
                // cut off at either side.
                Assert.True(label.Left >= 0 && label.Right <= toast.Width, $"label {label.Bounds} in a toast {toast.Width} wide");
                // Pumps messages every 10 ms until the toast disposes of itself. If it never does,
                // the test never returns.
                while (!toast.IsDisposed)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
        });
    }
}
