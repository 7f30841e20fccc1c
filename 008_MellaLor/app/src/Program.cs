using System;
using System.IO;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using MellaLor.QuickBooks;
using MellaLor.QuickBooks.ADC;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.UI;

namespace MellaLor.QuickBooksApp
{
    /// <summary>
    /// MellaLor.QuickBooksApp.exe [company file [web service URL [sign-on token]]]
    /// The company file defaults to the one last used (registry ...\PA\QuickBooks\CompanyFile), the
    /// web service URL to the product URL of the target environment (registry ADCURL). It opens the
    /// QuickBooks session, starts the web service's accounting session, runs the sync in its window
    /// and closes the QuickBooks session when the window closes.
    /// </summary>
    public static class Program
    {
        public static ILog Logger { get; private set; }

        [STAThread]
        public static int Main(string[] args)
        {
            var configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuickBooksApp.Log4net.config");
            if (File.Exists(configFile)) XmlConfigurator.Configure(new FileInfo(configFile));
            Logger = LogManager.GetLogger(typeof(Program));

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var companyFile = args.Length > 0 ? args[0] : QBSession.GetCompanyFile();
            var adcUrl = args.Length > 1 ? args[1] : PaProducts.GetTargetEnvironment().AdcUrl;
            var signonToken = args.Length > 2 ? args[2] : string.Empty;
            if (string.IsNullOrEmpty(companyFile) || string.IsNullOrEmpty(adcUrl))
            {
                PaMessageBox.ShowError("No QuickBooks company file or web service address is set.");
                return 1;
            }

            QBSession session = null;
            try
            {
                session = new QBSession(Logger);
                if (!session.LoadQBSession(companyFile)) return 1;
                QBSession.SaveCompanyFile(companyFile);

                var adc = new ADCAdminSession(adcUrl, Logger);
                adc.Start(signonToken);

                Application.Run(new SyncForm(session, adc, Logger));
                return 0;
            }
            catch (Exception ex)
            {
                Logger.Error("QuickBooks sync could not start.", ex);
                PaMessageBox.ShowError(ex.Message);
                return 1;
            }
            finally
            {
                if (session != null) session.CloseQBSession();
            }
        }
    }
}
