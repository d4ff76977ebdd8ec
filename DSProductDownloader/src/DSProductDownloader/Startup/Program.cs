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
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining), STAThread]
        public static void Main(string[] o)
        {
            // Must run before any window is created, because SetCompatibleTextRenderingDefault
            // throws once a window exists.
            InitializeVisualStyles();
            try
            {
                // With no arguments nothing happens and the program exits.
                if (o.Length > 0)
                {
                    SetCultureFromArguments(o);
                    // The first argument is read both as an ActionType and, when it is not
                    // Install, as a ProductIdentifier.
                    var s = (ActionType)Conversions.ToInteger(o.GetValue(0));
                    if (s == ActionType.Install)
                    {
                        InstallProduct(o);
                    }
                    else
                    {
                        ShowAdvertiser(GetProductLongName((ProductIdentifier)Conversions.ToInteger(o.GetValue(0))));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including bad or missing arguments, is swallowed, so the program
                // exits without a message.
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetCultureName(CultureType o)
        {
            switch (o)
            {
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
                    // Unknown culture values throw here and end the run through the catch in Main.
                    throw new InvalidOperationException(CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(248));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void StartDownload(string o, string s, string t, int u)
        {
            DownloadFile(o, s, t, u);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CultureInfo ApplyCulture(string o)
        {
            var s = new CultureInfo(o);
            Thread.CurrentThread.CurrentCulture = s;
            // Both are set so that formatting and resource lookups follow the chosen language.
            Thread.CurrentThread.CurrentUICulture = s;
            return s;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowAdvertiser(string o)
        {
            using (var productAdvertiserForm = new ProductAdvertiserForm(o))
            {
                // Blocks until the window closes. The using block then disposes it.
                productAdvertiserForm.ShowDialog();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetCultureFromArguments(string[] o)
        {
            CultureType cultureType;
            try
            {
                // The culture is always the last argument, and only when there are two or more. A
                // non-numeric value falls back to Default.
                cultureType = (CultureType)Conversions.ToInteger(Interaction.IIf(o.Length > 1, RuntimeHelpers.GetObjectValue(o.GetValue(o.Length - 1)), CultureType.Default));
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
        static void InstallProduct(string[] o)
        {
            switch (o.Length)
            {
                case 3:
                    {
                        LaunchProduct((ProductIdentifier)Conversions.ToInteger(o.GetValue(1)));
                        break;
                    }

                case 4:
                    {
                        LaunchProduct((ProductIdentifier)Conversions.ToInteger(o.GetValue(1)), o.GetValue(2).ToString());
                        break;
                    }

                case 5:
                    {
                        // Arguments 2 and 3 are joined with a separator into one launch argument.
                        LaunchProduct((ProductIdentifier)Conversions.ToInteger(o.GetValue(1)), o.GetValue(2).ToString() + CWthX4iNXlSXACSEIN.StringTable.Aj7Vt3iPH(274) + o.GetValue(3).ToString());
                        break;
                    }

                default:
                    {
                        // Reads indexes 1 to 4, and lengths 3 to 5 never reach here, so this path
                        // needs six or more arguments.
                        StartDownload(o.GetValue(1).ToString(), o.GetValue(2).ToString(), o.GetValue(3).ToString(), Convert.ToInt32(RuntimeHelpers.GetObjectValue(o.GetValue(4))));
                        break;
                    }
            }
        }
    }
}
