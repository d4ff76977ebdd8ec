/*
 * Runs Program.Main as a command-line entry point and checks its effects from outside. A product
 * launch is detected through launched.txt, a download through a file in the target folder, and a
 * window through Application.OpenForms. Before every test the constructor puts a stub script under
 * each product's file name, and WaitForLaunch polls for the stub's output. Arguments are a leading
 * mode number, then a product number, then optional arguments or download settings, and finally a
 * culture number. Bad or unknown values must end Main without an exception, since none is caught
 * here.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DSDownloader;
using DSProductDownloader.Startup;
using ConsoleLauncher;
using Xunit;

namespace DSProductDownloader.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The stubs and launched.txt are looked up in this folder.
        /// </summary>
        private readonly string folder = new ConsoleStartup().Info.DirectoryPath;
        private string LaunchedFile => Path.Combine(folder, "launched.txt");

        public ProgramTests()
        {
            // The stand-in product program goes in place under the products' file names.
            foreach (var name in new[] { "Writer.exe", "Painter.exe" })
            {
                // Overwrite is on, so a copy left by an earlier test is replaced instead of
                // raising an IOException.
                File.Copy(Path.Combine(folder, "stubs", "product-program.sh"), Path.Combine(folder, name), true);
            }
            // Clearing the output first means any launched.txt a test sees comes from that test's
            // own run; File.Delete does not throw when the file is absent.
            File.Delete(LaunchedFile);
        }

        private string WaitForLaunch()
        {
            // Polls every 100 ms for at most 100 tries, about ten seconds, because the product
            // runs as a separate process.
            for (int i = 0; i < 100 && !File.Exists(LaunchedFile); i++)
            {
                Thread.Sleep(100);
            }
            // One more pause after the file appears gives the stub time to finish writing; if the
            // file never appears, ReadAllText throws and the test fails.
            Thread.Sleep(100);
            return File.ReadAllText(LaunchedFile).TrimEnd('\n');
        }

        [Fact]
        public void NoArgumentsExitsWithoutWindow()
        {
            Program.Main(new string[0]);
            Assert.Empty(Application.OpenForms);
            Assert.False(File.Exists(LaunchedFile));
        }

        [Fact]
        public void AdvertiserShowsProductLongNameAndClosesWithButton()
        {
            var name = DSDownloaderModule.GetProductLongName(DSDownloaderModule.ProductIdentifier.Painter);
            using (var form = new ProductAdvertiserForm(name))
            {
                form.Show();
                Assert.Equal("Enterprise Painter", form.ProductNameLabel.Text);
                form.CloseButton.PerformClick();
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void InstallLaunchesProduct()
        {
            Program.Main(new[] { "0", "1", "1" });
            // Product 1 is Writer.exe. With no extra argument the output still ends in the space
            // that would separate the name from the arguments.
            Assert.Equal("Writer.exe ", WaitForLaunch());
        }

        [Fact]
        public void InstallLaunchesProductWithArgument()
        {
            // Any argument between the product number and the trailing culture number is passed on
            // to the product.
            Program.Main(new[] { "0", "2", "/open", "1" });
            Assert.Equal("Painter.exe /open", WaitForLaunch());
        }

        [Fact]
        public void InstallJoinsTwoArgumentsWithSeparator()
        {
            // The stand-in string table gives an empty separator.
            Program.Main(new[] { "0", "1", "left", "right", "2" });
            Assert.Equal("Writer.exe leftright", WaitForLaunch());
        }

        [Fact]
        public void InstallWithSixArgumentsDownloadsIntoNewFolder()
        {
            var source = Path.GetTempFileName();
            File.WriteAllText(source, "payload");
            var target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "new");
            // Six arguments select a download: mode, source URL (a file URI here), target folder,
            // file name, a number and the culture. The target's parent folders do not exist
            // beforehand, so Main has to create them.
            Program.Main(new[] { "0", new System.Uri(source).AbsoluteUri, target, "file.bin", "5000", "1" });
            Assert.Equal("payload", File.ReadAllText(Path.Combine(target, "file.bin")));
        }

        [Fact]
        public void LastArgumentSetsBothThreadCultures()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            // Install with too few arguments fails after the culture is applied.
            Program.Main(new[] { "0", "1" });
            // Culture number 1 is expected to replace the fr-FR set above with the invariant
            // culture, for both the culture and the UI culture.
            Assert.Equal(CultureInfo.InvariantCulture, Thread.CurrentThread.CurrentCulture);
            Assert.Equal(CultureInfo.InvariantCulture, Thread.CurrentThread.CurrentUICulture);
        }

        [Fact]
        public void BadArgumentEndsQuietly()
        {
            Program.Main(new[] { "not-a-number" });
            // The non-numeric value sits where the culture number goes, so parsing the last
            // argument can also fail quietly.
            Program.Main(new[] { "0", "1", "2", "3", "4", "not-a-number" });
            Assert.False(File.Exists(LaunchedFile));
        }

        [Fact]
        public void UnknownCultureEndsQuietlyWithNothingLaunched()
        {
            // 99 is not a known culture number. The half-second wait gives a product that started
            // by mistake time to write its file.
            Program.Main(new[] { "0", "1", "99" });
            Thread.Sleep(500);
            Assert.False(File.Exists(LaunchedFile));
        }

        [Fact]
        public void UnknownProductEndsQuietlyWithNothingLaunched()
        {
            // Product 9 is unknown in install mode, and mode 9 alone is unknown too; neither may
            // launch anything or open a window.
            Program.Main(new[] { "0", "9", "1" });
            Program.Main(new[] { "9" });
            Thread.Sleep(500);
            Assert.False(File.Exists(LaunchedFile));
            Assert.Empty(Application.OpenForms);
        }
    }
}
