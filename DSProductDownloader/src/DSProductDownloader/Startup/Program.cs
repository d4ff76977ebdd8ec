/*
 * Entry point of a Windows Forms program whose behaviour is chosen by numeric command-line
 * arguments. Main enables visual styles, applies a culture taken from the last argument, then
 * either installs a product via InstallProduct or shows a modal advertiser form for the product
 * numbered by the first argument. Culture must be set before the form is built so its text uses
 * that culture. Any exception on the way is caught and dropped, so the process simply exits.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DSDownloader;
using static DSDownloader.DSDownloaderModule;
using System.Globalization;
using Microsoft.VisualBasic;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace DSProductDownloader.Startup
{
    [StandardModule]
    internal static class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitializeVisualStyles()
        {
            // SetCompatibleTextRenderingDefault must run before any window is created, which is
            // why Main calls this first.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        /// <summary>
        /// STAThread is required for Windows Forms dialogs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining), STAThread]
        public static void Main(string[] args)
        {
            InitializeVisualStyles();
            try
            {
                // With no arguments nothing further happens and the program exits.
                if (args.Length > 0)
                {
                    SetCultureFromArguments(args);
                    // The same first argument is read as an ActionType here and, on the other
                    // branch, as a ProductIdentifier.
                    var action = (ActionType)Conversions.ToInteger(args[0]);
                    if (action == ActionType.Install)
                    {
                        InstallProduct(args);
                    }
                    else
                    {
                        ShowAdvertiser(GetProductLongName((ProductIdentifier)Conversions.ToInteger(args[0])));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is recorded and cleared at once, so failures such as a non-numeric
                // argument end the program silently.
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetCultureName(CultureType culture)
        {
            switch (culture)
            {
                // An empty name yields the invariant culture in ApplyCulture.
                case CultureType.USEnglish:
                case CultureType.Default:
                    return "";
                case CultureType.France:
                    return CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(178);
                case CultureType.Germany:
                    return CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(192);
                case CultureType.Spain:
                    return CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(206);
                case CultureType.Italy:
                    return CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(220);
                case CultureType.Japan:
                    return CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(234);
                default:
                    // Unlisted values throw, and Main's catch swallows it.
                    throw new InvalidOperationException(CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(248));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void StartDownload(string url, string folder, string fileName, int timeout)
        {
            DownloadFile(url, folder, fileName, timeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CultureInfo ApplyCulture(string cultureName)
        {
            // Sets both formatting and UI culture on the current thread so later forms and
            // resources follow it.
            var culture = new CultureInfo(cultureName);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            return culture;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowAdvertiser(string productLongName)
        {
            // The dialog is modal, and the form is disposed once it closes.
            using (var productAdvertiserForm = new ProductAdvertiserForm(productLongName))
            {
                productAdvertiserForm.ShowDialog();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetCultureFromArguments(string[] args)
        {
            CultureType cultureType;
            try
            {
                // The culture is always the last argument once there are two or more; for example
                // "1 3 2" takes culture 2. With one argument Default is used. A non-numeric value
                // throws InvalidCastException, which falls back to Default.
                cultureType = (CultureType)Conversions.ToInteger(Interaction.IIf(args.Length > 1, args[args.Length - 1], CultureType.Default));
            }
            catch (InvalidCastException ex)
            {
                ProjectData.SetProjectError(ex);
                cultureType = CultureType.Default;
                ProjectData.ClearProjectError();
            }

            ApplyCulture(GetCultureName(cultureType));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InstallProduct(string[] args)
        {
            // The count includes the trailing culture argument: 3 passes only the product, 4 adds
            // args[2], and 5 joins args[2] and args[3].
            switch (args.Length)
            {
                case 3:
                    {
                        LaunchProduct((ProductIdentifier)Conversions.ToInteger(args[1]));
                        break;
                    }

                case 4:
                    {
                        LaunchProduct((ProductIdentifier)Conversions.ToInteger(args[1]), args[2]);
                        break;
                    }

                case 5:
                    {
                        LaunchProduct((ProductIdentifier)Conversions.ToInteger(args[1]), args[2] + CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(274) + args[3]);
                        break;
                    }

                default:
                    {
                        // Any other count is read as a download of url, folder, file name and a
                        // timeout taken from args[4].
                        StartDownload(args[1], args[2], args[3], Convert.ToInt32(args[4]));
                        break;
                    }
            }
        }
    }
}
