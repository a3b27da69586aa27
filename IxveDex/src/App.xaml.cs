/*
 * Turns the startup arguments into local settings, builds the main window from them and shows it,
 * optionally as a zero-size window with no border. Each argument is tested against every switch in
 * turn, so when several arguments set the same value, the last one wins. Valued switches take
 * everything after the first '=' as their value. Numeric values that fail to parse show a message
 * box and keep their previous value.
 */
using System;
using System.Linq;
using System.Windows;

namespace IxveDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            MainWindow wnd;  // Okno aplikace
            string v_dic_popl = "";  // DIC popleatele
            // The production URL is the default. Either /PG or /ServiceURL= replaces it, and
            // whichever comes later in the argument list wins.
            string par_url_eet = "https://prod.eet.cz:443/eet/services/EETServiceSOAP/v3";  // URL EET služby
            // The input file name is used as given unless /InputParameters= supplies another.
            string par_in = "IxveDex.txt";  // Vstupní argumenty pro EET server
            string par_in_url = ""; // URL adresa pro kontrolu připojení
            int par_wait = 0;  // Časové zpoždění
            string us_sert_klic = ""; // Klíč k certifikátu
            bool sw_EET_LOG = false;
            bool sw_EET_TEST = false;
            bool mini_okno = false;
            bool sw_MCS = false;
            string par_PKP_control = "";
            string par_PKP_my = "";
            bool sw_EET_DIAG = false;
            // The repeat count defaults to 3 and changes only when /RepeatNum= holds a parseable
            // integer.
            int POCITADLO = 3;

            // Zpracování vstupních argumentů
            for (int i = 0; i != e.Args.Length; i++)
            {
                // /PG, /StartMinimized, /LogON and /TestON need an exact match, while the other
                // switches match with Contains anywhere in the argument.
                if (e.Args[i] == "/PG") // Varianta PG prostředí
                {
                    par_url_eet = "https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3";
                }

                if (e.Args[i] == "/StartMinimized")  // Start minimalizovaného okna
                {
                    mini_okno = true;
                }

                if (e.Args[i].Contains("/DIC="))  // Vstupní parametr s DIC
                {
                    string par_DIC = e.Args[i];
                    // Everything after the first '=' is the value, and any later '=' stays in it.
                    // For example, "/DIC=CZ123" has length 10, so the position is 5 and
                    // Substring(5, 5) gives "CZ123". With nothing after '=', the value is an empty
                    // string.
                    int Pozice_DIC = par_DIC.IndexOf("=") + 1;
                    v_dic_popl = par_DIC.Substring(Pozice_DIC, par_DIC.Length - Pozice_DIC);
                }
                if (e.Args[i] == "/LogON")
                {
                    sw_EET_LOG = true;
                }
                if (e.Args[i] == "/TestON")
                {
                    sw_EET_TEST = true;
                }
                if (e.Args[i].Contains("/ServiceURL="))  // Vstupní parametr s URL singService
                {
                    string par_URL = e.Args[i];
                    int Pozice_URL = par_URL.IndexOf("=") + 1;
                    par_url_eet = par_URL.Substring(Pozice_URL, par_URL.Length - Pozice_URL);
                }
                if (e.Args[i].Contains("/InputParameters="))  // Vstupní parametr s daty pro EET
                {
                    string par_in_v = e.Args[i];
                    int Pozice_IN = par_in_v.IndexOf("=") + 1;
                    par_in = par_in_v.Substring(Pozice_IN, par_in_v.Length - Pozice_IN);
                }
                if (e.Args[i].Contains("/InternetCheckURL="))  // Vstupní parametr s URL pro kontrolu připojení
                {
                    string par_URL_test = e.Args[i];
                    int Pozice_URL_test = par_URL_test.IndexOf("=") + 1;
                    par_in_url = par_URL_test.Substring(Pozice_URL_test, par_URL_test.Length - Pozice_URL_test);
                }
                if (e.Args[i].Contains("/K="))  // Klíč k certifikátu
                {
                    string par_klic = e.Args[i];
                    int Pozice_K = par_klic.IndexOf("=") + 1;
                    us_sert_klic = par_klic.Substring(Pozice_K, par_klic.Length - Pozice_K);
                }
                // If parsing fails, the message box is shown, par_wait keeps 0 or the value from
                // an earlier /EndDelay=, and the loop goes on with the next argument.
                if (e.Args[i].Contains("/EndDelay="))  // Vstupní parametr se zpožděním v ms
                {
                    try
                    {
                        string par_delay = e.Args[i];
                        int Pozice_delay = par_delay.IndexOf("=") + 1;
                        // Convert.ToInt32 throws FormatException on empty or non-numeric text and
                        // OverflowException beyond the int range, and both land in the catch.
                        par_wait = Convert.ToInt32(par_delay.Substring(Pozice_delay, par_delay.Length - Pozice_delay));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Chybný parametr EndDelay", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
                // Because this is a substring test, any argument containing "/MCS" sets the
                // switch, whatever else it holds.
                if (e.Args[i].Contains("/MCS"))
                {
                    sw_MCS = true;
                }
                // Like /MCS, any argument containing "/DIAG" turns diagnostics on.
                if (e.Args[i].Contains("/DIAG"))
                {
                    sw_EET_DIAG = true;
                }
                if (e.Args[i].Contains("/ControlPKP="))
                {
                    string par_ControlPKP = e.Args[i];
                    int Pozice_ControlPKP = par_ControlPKP.IndexOf("=") + 1;
                    par_PKP_control = par_ControlPKP.Substring(Pozice_ControlPKP, par_ControlPKP.Length - Pozice_ControlPKP);
                }
                if (e.Args[i].Contains("/MyPKP="))
                {
                    string par_MyPKP = e.Args[i];
                    int Pozice_MyPKP = par_MyPKP.IndexOf("=") + 1;
                    par_PKP_my = par_MyPKP.Substring(Pozice_MyPKP, par_MyPKP.Length - Pozice_MyPKP);
                }
                if (e.Args[i].Contains("/RepeatNum="))
                {
                    string par_PocitadloI = e.Args[i];
                    int Pozice_PocitadloI = par_PocitadloI.IndexOf("=") + 1;
                    // A non-numeric value is reported like EndDelay, and POCITADLO keeps its value.
                    try
                    {
                        POCITADLO = Convert.ToInt32(par_PocitadloI.Substring(Pozice_PocitadloI, par_PocitadloI.Length - Pozice_PocitadloI));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Chybný parametr RepeatNum", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

            }

            // Relevantní parametry se předají do hlavního okna aplikace
            wnd = new MainWindow(v_dic_popl, par_url_eet, par_in, par_in_url, par_wait, us_sert_klic, sw_EET_LOG, sw_EET_TEST, sw_MCS, par_PKP_control, par_PKP_my, sw_EET_DIAG, POCITADLO);

            // Nastavení pro startovací provoz bez viditelného GUI
            if (mini_okno)
            {
                // Zero size, no border, no taskbar entry and no activation leave the window
                // present but not seen or focused. These are set before Show so the window never
                // appears at its normal size.
                wnd.Width = 0;
                wnd.Height = 0;
                wnd.WindowStyle = WindowStyle.None;
                wnd.ShowInTaskbar = false;
                wnd.ShowActivated = false;
            }

            // Show runs in both cases, so the window exists and runs its logic even when minimised
            // startup hides it.
            wnd.Show();  // Zobrazí hlavní okno
        }
    }
}
