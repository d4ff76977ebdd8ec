using System;
using System.Diagnostics;
using System.IO;
using ComputerDevices;
using ConsoleLauncher;
using Microsoft.VisualBasic.CompilerServices;

namespace DSDownloader
{
    /// <summary>
    /// The downloader's actions, products and cultures, and the work that Program.Main starts.
    /// </summary>
    [StandardModule]
    internal static class DSDownloaderModule
    {
        /// <summary>
        /// What the first argument asks for. Install shares no number with a product.
        /// </summary>
        internal enum ActionType
        {
            Install = 0
        }

        /// <summary>
        /// The products that can be advertised and launched.
        /// </summary>
        internal enum ProductIdentifier
        {
            Writer = 1,
            Painter = 2,
            Organizer = 3
        }

        /// <summary>
        /// The culture picked by the last argument.
        /// </summary>
        internal enum CultureType
        {
            Default = 0,
            USEnglish = 1,
            France = 2,
            Germany = 3,
            Spain = 4,
            Italy = 5,
            Japan = 6
        }

        /// <summary>
        /// The program's own My.Application and My.Computer.
        /// </summary>
        private static readonly ConsoleStartup Application = new ConsoleStartup();
        private static readonly ComputerHost Computer = new ComputerHost();

        /// <summary>
        /// Returns the product's long name; an unknown product throws.
        /// </summary>
        internal static string GetProductLongName(ProductIdentifier product)
        {
            switch (product)
            {
                case ProductIdentifier.Writer:
                    return "Enterprise Writer";
                case ProductIdentifier.Painter:
                    return "Enterprise Painter";
                case ProductIdentifier.Organizer:
                    return "Enterprise Organizer";
                default:
                    throw new ArgumentOutOfRangeException(nameof(product));
            }
        }

        /// <summary>
        /// Returns the file name of the product's program, named after the product; an unknown
        /// product throws.
        /// </summary>
        private static string GetProductFileName(ProductIdentifier product)
        {
            if (!Enum.IsDefined(typeof(ProductIdentifier), product))
            {
                throw new ArgumentOutOfRangeException(nameof(product));
            }
            return product + ".exe";
        }

        internal static void LaunchProduct(ProductIdentifier product)
        {
            LaunchProduct(product, string.Empty);
        }

        /// <summary>
        /// Starts the product's program, which lies in this program's folder, with the argument line.
        /// </summary>
        internal static void LaunchProduct(ProductIdentifier product, string arguments)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(Application.Info.DirectoryPath, GetProductFileName(product)), arguments);
            startInfo.UseShellExecute = false;
            Process.Start(startInfo).Dispose();
        }

        /// <summary>
        /// Downloads the URL into the folder under the file name, overwriting it. The timeout is the
        /// connection time-out in milliseconds.
        /// </summary>
        internal static void DownloadFile(string url, string folder, string fileName, int timeout)
        {
            Directory.CreateDirectory(folder);
            Computer.Network.DownloadFile(url, Path.Combine(folder, fileName), string.Empty, string.Empty, false, timeout, true);
        }
    }
}
