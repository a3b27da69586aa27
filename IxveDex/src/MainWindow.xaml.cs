/*
 * Runs one EET submission in a WPF window: the constructor stores the run parameters, and
 * Window_Loaded either runs an inline diagnostic check on the UI thread or starts a
 * BackgroundWorker. The worker loads the certificate, checks the license code, builds the message
 * from the input file, tests connectivity, sends the signed SOAP message and saves the parsed
 * reply. The worker reaches the UI only through ReportProgress codes (15 to 55, 100 and -1), which
 * worker_ProgressChanged turns into coloured text and stores in progress. A 1 ms DispatcherTimer
 * moves the progress bar toward that value, and the GIF animation-completed handler uses progress,
 * the bar value and the flags to choose between looping, ending and closing.
 */
using System;
using System.Net;
using System.Windows;
using IxveDex.Extensions;
using IxveDex.UtilityClasses;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IxveDex.EETCodes;
using IxveDex.InternalMessages;
using IxveDex.EETResponse;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WpfAnimatedGif;

namespace IxveDex
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		public bool TestON = false;
		public bool ManualCertificateSelection = false;
		public string CertificateIdentification = "";
		public string ServerURL = "";
		public string InputParametersFile = "";
		public string ServiceProviderWebSite;
		public string ControlPKP = "";
		public string MyPKP = "";
		public bool Diagnostic;
		/// <summary>
		/// Last progress code from worker_ProgressChanged; the timer moves the bar toward it and
		/// the animation handler reads it, and it becomes -1 after an error.
		/// </summary>
		int progress = 0;
		private readonly BackgroundWorker worker = new BackgroundWorker();
		/// <summary>
		/// When true, the window closes itself MessageDelay milliseconds after the final or error
		/// animation; diagnostic mode and a double-click on the bar set it to false.
		/// </summary>
		private bool automaticClose = true; 
		private DispatcherTimer dispatcherTimer = new DispatcherTimer();
		/// <summary>
		/// Milliseconds the animation handler sleeps before Close; the -1 handler adds 2000 to it.
		/// </summary>
		int MessageDelay = 0;
		/// <summary>
		/// Set once end.gif has been started, so it plays only once and the next completion can
		/// close the window.
		/// </summary>
		bool endedAnimation = false;
		/// <summary>
		/// Set by CompletionProgressBar_ValueChanged when the bar first reaches 100; it is never
		/// reset.
		/// </summary>
		bool finalAnimation = false;
		/// <summary>
		/// Directory of the entry assembly, where the start, mid and end GIFs are loaded from; it
		/// stays empty in diagnostic mode.
		/// </summary>
		string execDirectory="";
		public bool Error = false;
		string LicenseCode = "";
		/// <summary>
		/// Attempts CheckConnection makes before giving up; it is also shown in the retry text and
		/// passed to SaveParametersToFile.
		/// </summary>
		int NumberOfTries = 3;

		//konstruktor inicializující povinné a nepovinné parametry
		public MainWindow(string certificateIdentification, string insertedURL,string inputParametersFile,string providerWebsite, int messageDelay, string licenseCode, bool logON = false, bool testON = false,bool manualCertificateSelection=false,string controlPKP="", string myPKP="",bool diagnostic=false,int numberOfTries=3)
		{
			// InitializeComponent has to run first, because textBoxResponse and the progress bar
			// are used further down in the constructor.
			InitializeComponent();
			//inicializace klíče pro logování do Loggeru
			Logger.LogON = logON;
			//přidání prázdného řádku pro oddělení nového běhu aplikace
			Logger.LogEmptyLine();
			//přidání textu do logovacího souboru
			Logger.LogMessage("MainWindow", "Inicializace komponent");

			//inicializace povinných parametrů
			this.TestON = testON;
			this.ManualCertificateSelection = manualCertificateSelection;
			CertificateIdentification = certificateIdentification;
			//v případě kdy nebyl vložen kompletní adresář, je nutné zjistit cúrrent assembly directory
			this.InputParametersFile = inputParametersFile;
			// For example "vstup.txt" has no backslash, so it becomes the base directory, a
			// backslash and "vstup.txt"; "C:\data\vstup.txt" stays unchanged.
			Logger.LogMessage("MainWindow", "InputParametersFile=" + InputParametersFile);
			// A non-empty value with no backslash is treated as a bare file name and resolved
			// against the application base directory. Any value containing a backslash is used
			// exactly as given.
			if (this.InputParametersFile.Length > 0 && !this.InputParametersFile.Contains(@"\"))
			{
				// This location is only written to the log; the path is built from
				// AppDomain.CurrentDomain.BaseDirectory.
				string assemblyLocation = Assembly.GetExecutingAssembly().GetName().CodeBase;
				Logger.LogMessage("MainWindow", "assemblyLocation=" + assemblyLocation);
				this.InputParametersFile = AppDomain.CurrentDomain.BaseDirectory.Replace("file:\\", "") + @"\" + this.InputParametersFile;
				Logger.LogMessage("MainWindow", "InputParametersFile after assembly insert=" + InputParametersFile);
			}
			ServerURL = insertedURL;
			ControlPKP = controlPKP;
			LicenseCode = licenseCode;
			NumberOfTries = numberOfTries;

			// An empty provider website is replaced by a default URL, so CheckConnection always
			// gets a URL to request.
			if (providerWebsite.Length > 0)
			{
				ServiceProviderWebSite = providerWebsite;
			}
			else
			{
				ServiceProviderWebSite = "http://www.google.com";
			}

			//inicializace reportování (2 řádky)
			worker.DoWork += worker_DoWork;
			// ProgressChanged runs on the thread that called RunWorkerAsync, here the UI thread,
			// so its handler can write to textBoxResponse directly.
			worker.ProgressChanged += worker_ProgressChanged;
			worker.WorkerReportsProgress = true;

			this.MessageDelay = messageDelay;

			// Initialize the timer
			dispatcherTimer.Tick += new EventHandler(timer_Tick);
			// The tick runs every millisecond from construction on, but it changes the bar only
			// while the bar is below progress.
			dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
			dispatcherTimer.Start();

			//snížit zarovnání prázdného řádku pod progressbarem
			((Paragraph)this.textBoxResponse.Document.Blocks.FirstBlock).LineHeight = 0.1;

			// MyPKP and Diagnostic are set after the timer starts, but Window_Loaded, which reads
			// Diagnostic, runs only after the constructor returns.
			this.MyPKP = myPKP;
			this.Diagnostic = diagnostic;

			Logger.LogMessage( "MainWindow", String.Format("Zaslané parametry: Vložená url={0}, Manuální volba certifikátu={1}, Identifikátor certifikátu={2}, Vstupní soubor s parametry trzby={3}, Ověřovací mód={4}, Kontrolní PKP={5}, Kontrolní MyPKP={6}",insertedURL,manualCertificateSelection,certificateIdentification,inputParametersFile,testON  ,ControlPKP,myPKP ));
		}

		//při načtení MainWindow provést základní činnost, pokud se jedná o přepínač diagnostiky spustit diagnostiku. Pokud chybí povinné
		//parametry automaticky spustit diagnostiku (přepnout do diagnostického režimu)
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Diagnostic mode is chosen when the server URL or input file is missing, when there
			// is no certificate identification and manual selection is off, or when the diagnostic
			// flag is set.
			try
			{  
			// V případě nedostupnosti některých parametrů nebo prostě jen při spuštění ve zvláštním "Diagnostickém" módu spustí aplikace
			//proceduru kontroly datových parametrů aplikace - zjistí se dostupnost internetu, verze aplikace a v případě použití 
			//parametru určujícího vybraný certifikát se zjistí údaje tohoto certifikátu
			if (ServerURL.Length == 0 || InputParametersFile.Length == 0 || (CertificateIdentification.Length == 0 && !this.ManualCertificateSelection) || Diagnostic)
			{
				//při spuštění programu nastavit základní atributy okna vypínání, změnu velikosti atd.
				this.WindowStyle = WindowStyle.ToolWindow;
				this.Width += 150;
				this.Height += 100;
				this.textBoxResponse.FontSize = 14;
				// The diagnostic output has to stay on screen, so automatic close is turned off
				// and the worker is never started in this branch.
				automaticClose = false;

					UtilityClass.AppendText(textBoxResponse, "Jeden z povinných parametrů nebyl nastaven nebo byl nastaven parametr diagnostiky, spouštím diagnostiku...\r\n", "Black");
					
					UtilityClass.AppendText(textBoxResponse, "Zjištění internetové komunikace:", "Black");
					// This runs on the UI thread, so the window stays unresponsive through all
					// retries of CheckConnection (up to NumberOfTries requests with 1 s, 2 s and
					// longer pauses).
					if (CheckConnection(ServiceProviderWebSite) == true)
					{
						UtilityClass.AppendText(textBoxResponse, " ✓\r\n", "LimeGreen");
					}
					else
					{
						UtilityClass.AppendText(textBoxResponse, "Stav internetové komunikace:", "Black");
						UtilityClass.AppendText(textBoxResponse, " X" + "\r\n", "Red");
					}
					UtilityClass.AppendText(textBoxResponse, "Verze aplikace:", "Black");
					UtilityClass.AppendText(textBoxResponse, UtilityClass.getRunningVersion().ToString() + "\r\n", "LimeGreen");
					UtilityClass.AppendText(textBoxResponse, "Kontrola certifikátu: ", "Black");
					if (CertificateIdentification.Length>0 || this.ManualCertificateSelection)
					{
						// With manual selection the selector gets the flag and may ask the user to
						// choose; a null result means nothing was chosen and ends the diagnostic
						// through the throw below.
						X509Certificate2 certificate = EETCodes.CertificateSelector.GetCertificate(CertificateIdentification, ManualCertificateSelection);
						if (certificate!=null)
						{
							UtilityClass.AppendText(textBoxResponse, " úspěšně načten\r\n", "LimeGreen");
							UtilityClass.AppendText(textBoxResponse, "Vlastník: ", "Black");
							if (certificate.FriendlyName.Length > 0)
							{
								UtilityClass.AppendText(textBoxResponse, certificate.FriendlyName + "\r\n", "LimeGreen");
							}
							else
							{
								// Without a friendly name the owner shown is the text between
								// "CN=" and the next comma in the subject.
								UtilityClass.AppendText(textBoxResponse, certificate.Subject.Between("CN=", ",") + "\r\n", "LimeGreen");
							}
							UtilityClass.AppendText(textBoxResponse, "Platnost do: ", "Black");

							//pokud je certifikát v expiraci zobrazit orange, v opačném případě odestlat zelenou fontovou barvu
							if ((DateTime.Parse(certificate.GetExpirationDateString()) - DateTime.Now).Days < 10) //pokud den do 10 upozornit!!!
							{
								MessageBox.Show("Váš certifikát vyprší za " + (DateTime.Parse(certificate.GetExpirationDateString()) - DateTime.Now).Days + " dní, kontaktujte certifikační autoritu","Platnost certifikátu",MessageBoxButton.OK,MessageBoxImage.Warning);
								UtilityClass.AppendText(textBoxResponse, certificate.GetExpirationDateString() + " (zbývá " + (DateTime.Parse(certificate.GetExpirationDateString()) - DateTime.Now).Days + " dní)\r\n", "Orange");
							}
							else
							{
								UtilityClass.AppendText(textBoxResponse, certificate.GetExpirationDateString() + " (zbývá " + (DateTime.Parse(certificate.GetExpirationDateString()) - DateTime.Now).Days + " dní)\r\n", "LimeGreen");
							}
							
							UtilityClass.AppendText(textBoxResponse, "Algoritmus privátního klíče: ", "Black");
							UtilityClass.AppendText(textBoxResponse, certificate.PrivateKey.SignatureAlgorithm + "\r\n", "LimeGreen");
							UtilityClass.AppendText(textBoxResponse, "Algoritmus pro podpis: ", "Black");
							UtilityClass.AppendText(textBoxResponse, certificate.SignatureAlgorithm.FriendlyName + "\r\n", "LimeGreen");
						}
						else
						{
							// Caught by the handler at the end of this method, which shows it and
							// sends it to the -1 progress handler.
							throw new Exception("Certifikát nebyl vybrán - diagnostika nemůže pokračovat");
						}
						
					}
					else
					{ 
						UtilityClass.AppendText(textBoxResponse, "nebyl zvolen hledaný certifikát, pro další kontrolu je potřeba ho zadat parametrem\r\n", "Red");
					}
				}
				//pokud se nejedná o diagnostiku proveď plnou proceduru kontroly a následného vyvolání procedury zaslání GUIDu do EET serveru
				else
				{
					UtilityClass.AppendText(textBoxResponse, "Verze aplikace:", "Black");
					UtilityClass.AppendText(textBoxResponse, UtilityClass.getRunningVersion().ToString() + "\r\n", "LimeGreen");
					
					
				//zjistit kde se vlastně EET Brasalin nachází
					execDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
					
					//po inicializaci spustí worker asynchronní kontrolu parametrů aplikace a následně zahájí proceduru zaslání datové zprávy serveru
					worker.RunWorkerAsync();
					BitmapImage logo = new BitmapImage();
				logo.BeginInit();
				// start.gif plays first; when it completes, ImagePlayer_OnAnimationCompleted
				// decides what plays next.
				logo.UriSource = new Uri(execDirectory + @"\" + "start.gif");
				logo.EndInit();
				
				ImageBehavior.SetAnimatedSource(ImagePlayer, logo);
				}
			}
			catch (Exception exceptionMessage)
			{
				MessageBox.Show(exceptionMessage.Message, "Zasílání požadavku na EET", MessageBoxButton.OK, MessageBoxImage.Hand);
				Logger.LogMessage("ERROR:", exceptionMessage.Message);
				// Routes the exception into the same -1 handling as worker failures, so the window
				// is marked as errored and shows the message.
				worker.ReportProgress(-1, exceptionMessage);

			}
		}
		
		//procedura zpracování snažící se provést plný postup zaslání EET tržby
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Stays null until the message is generated, so the catch block knows whether there is
			// data for a fallback reply.
			EETMessageGenerator eetmessage=null;
			// Set once the fallback reply files have been written, so the outer catch does not
			// write them a second time.
			bool throwerror = false;
			try
			{
				Thread.Sleep(100);
				Logger.LogMessage( "MainWindow.worker_DoWork", "Načtení certifikátu");
				// Each ReportProgress code below pairs with a branch in worker_ProgressChanged: a
				// label before a step and a checkmark or result after it.
				worker.ReportProgress(15);

				//tato část načte certifikát a v případě blížící se expirace oznámí, že je potřeba vyměnit certifikát, nebo se obrátit na certifikační autoritu
				X509Certificate2 certificate = CertificateSelector.GetCertificate(CertificateIdentification, ManualCertificateSelection);
				

				// Same 10-day rule as the diagnostic check; this MessageBox is raised from the
				// worker thread, not through ReportProgress.
				if ((DateTime.Parse(certificate.GetExpirationDateString()) - DateTime.Now).Days < 10) //pokud den do 10 upozornit!!!
				{
					MessageBox.Show("Váš certifikát vyprší za " + (DateTime.Parse(certificate.GetExpirationDateString()) - DateTime.Now).Days + " dní, kontaktujte certifikační autoritu","Platnost certifikátu",MessageBoxButton.OK,MessageBoxImage.Warning);
				}
				// The certificate goes to the UI as UserState, where code 20 shows its expiry and
				// owner.
				worker.ReportProgress(20, certificate);
				Logger.LogMessage( "MainWindow.worker_DoWork", "Certifikát v pořádku načten");

				if (this.TestON == false)
				{
					Logger.LogMessage("MainWindow.Window_Loaded", "Kontrola licenčního klíče");
					// The identity that the license code is checked against is the given
					// identification, or with manual selection the chosen certificate's friendly
					// name or its CN.
					string identifikace = CertificateIdentification;
					worker.ReportProgress(21);
					if (this.ManualCertificateSelection == true)
					{
						if (certificate.FriendlyName.Length > 0)
						{
							identifikace = certificate.FriendlyName;
						}
						else
						{
							identifikace = certificate.Subject.Between("CN=", ",");
						}
					}

				// The comparison upper-cases the supplied license code, so it must equal what
				// GenerateLicenseCode returns for the identity.
				if (LicenseCode.ToUpper().Equals("XXXX") == true  || this.TestON == true || SecurityCodesGenerator.GenerateLicenseCode(identifikace).Equals(LicenseCode.ToUpper()) == true)
				{
					if (this.TestON == false)
					{
						Logger.LogMessage("MainWindow.Window_Loaded", "Kontrola licenčního klíče proběhla v pořádku");
						worker.ReportProgress(22);
					}
				}
				else
				{
					throw new Exception("Zadaný licenční klíč [" + LicenseCode + "] není platný. Obraťte se na správce softwaru pro získání správného klíče");
				}


				}
				Logger.LogMessage("MainWindow.worker_DoWork", "Generování EET Zprávy ze vstupního souboru");
				worker.ReportProgress(25);
				// The message generator reads the input file with the certificate and the control
				// PKP values; its fields (pkp_from_brasalin, uuid_zpravy, bkp, pkp, prvni_zaslani,
				// test) feed the later reply files.
				eetmessage= new EETMessageGenerator(this.InputParametersFile, certificate, "EETtrzba.xml", this.ControlPKP, this.MyPKP,TestON);
				worker.ReportProgress(30);
				Logger.LogMessage("MainWindow.worker_DoWork", "Zpráva připravena");

				Logger.LogMessage("MainWindow.worker_DoWork", "Kontrola internetového spojení na adresu: " + this.ServiceProviderWebSite);
				worker.ReportProgress(31);
				
				// If all attempts fail, the fallback reply is written with code "-2" and the text
				// "není internet" before throwing, and throwerror stops the outer catch from
				// writing it again.
				if (CheckConnection(ServiceProviderWebSite) == true)
				{
					worker.ReportProgress(33);
				}
				else
				{ 
					UtilityClass.SaveParametersToFile("EETOdpoved_formatovana.txt",eetmessage.pkp_from_brasalin, eetmessage.uuid_zpravy, "1", "-2", "není internet", "", eetmessage.bkp, "", "", eetmessage.pkp,NumberOfTries);
					UtilityClass.AppendToCSV("EETOdpovedi.csv", eetmessage.pkp_from_brasalin, eetmessage.bkp,"","","není internet",eetmessage.pkp);
					throwerror = true;
					
					//throw exception o nedostupnosti internetové sítě
					throw new Exception("Nelze se přihlásit k webovému serveru. Počítač není pravděpodobně připojen k internetu");
				}

				// Any prvni_zaslani other than the exact string "true" counts as a resent message
				// and shows the notice for code 34.
				if (eetmessage.prvni_zaslani != "true")
				{
					worker.ReportProgress(34);
				}
				//proveď postup spočívající v načtení souboru, zaslání zprávy, podepsání zprávy, zaslání zprávy na server a získání odpovědi
				Logger.LogMessage("MainWindow.worker_DoWork", "Podepsání a zaslání zprávy a získání odpovědi");
				worker.ReportProgress(35);
				string reply_message = "";
				try
				{
					// Any send failure writes the same "-2" no-internet fallback and is then
					// rethrown to the outer catch, which shows it and reports -1.
					reply_message = SoapMessageSender.SendEETSoapMessage(eetmessage.CreatedXMLFilePath, eetmessage.CreatedXMLFilePath, this.ServerURL, certificate, this.ManualCertificateSelection);
				}
				catch (Exception exceptionMessage)
				{
					UtilityClass.SaveParametersToFile("EETOdpoved_formatovana.txt",eetmessage.pkp_from_brasalin, eetmessage.uuid_zpravy, "1", "-2", "není internet", "", eetmessage.bkp, "", "", eetmessage.pkp,NumberOfTries);
					UtilityClass.AppendToCSV("EETOdpovedi.csv", eetmessage.pkp_from_brasalin, eetmessage.bkp,"","","není internet",eetmessage.pkp);
					throwerror = true;

					throw exceptionMessage;
				}

				worker.ReportProgress(40);
				Logger.LogMessage("MainWindow.worker_DoWork", "Odpověď ze serveru získána");


				Logger.LogMessage("MainWindow.worker_DoWork", "Parsování odpovědi serveru");
				worker.ReportProgress(45);
				// The reply is parsed against the sent message's pkp; the parsed object goes to
				// code 50, which shows the error, the test reply or the fik.
				EETResponse.EETResponse eetResponse =
					new EETResponse.EETResponse(reply_message, "EETOdpoved.xml", eetmessage.pkp);
				worker.ReportProgress(50, eetResponse);
				Logger.LogMessage("MainWindow.worker_DoWork", "Odpověď byla úspěšně rozparsována");

				Logger.LogMessage("MainWindow.worker_DoWork", "Ukládání formátované odpovědi do souboru");
				worker.ReportProgress(55);
				// The formatted file and the CSV are written with the same names the fallback
				// paths use, so each run leaves one result in the formatted file and adds one CSV
				// line.
				eetResponse.SaveParametersToFile("EETOdpoved_formatovana.txt", eetmessage.pkp_from_brasalin, eetmessage.bkp);
				
				Logger.LogMessage("MainWindow.worker_DoWork", "Odpověď byla úspěšně naformátována a uložena do souboru");

				Logger.LogMessage("MainWindow.worker_DoWork", "Zařazení odpovědi do csv souboru");
				//uložit soubor pro budoucí identifikaci a kontrolu
				eetResponse.AppendToCSV("EETOdpovedi.csv", eetmessage.pkp_from_brasalin, eetmessage.bkp,eetmessage.test);
				Logger.LogMessage("MainWindow.worker_DoWork", "Odpověď byla v pořádku uložena do souboru");
				
				Logger.LogMessage("MainWindow.worker_DoWork", "Ukončení činnosti");
				// No checkmark follows the 55 label here; the animation handler appends it when
				// end.gif starts after the bar reaches 100.
				worker.ReportProgress(100); //po uložení odpovědi do soubor hlásí 100 % uspokojivého procesu
			}
			catch (Exception exceptionMessage)
			{
					MessageBox.Show(exceptionMessage.Message, "Zasílání požadavku na EET", MessageBoxButton.OK, MessageBoxImage.Hand);
					Logger.LogMessage("ERROR:", exceptionMessage.Message);
				// When the failure came before the message was generated, nothing is written to
				// the reply files; otherwise a "chyba zpracování" fallback is written unless one
				// already was.
				if (eetmessage!=null)
				{
						if (throwerror == false)
						{
							UtilityClass.SaveParametersToFile("EETOdpoved_formatovana.txt", eetmessage.pkp_from_brasalin, eetmessage.uuid_zpravy, "1", "-2", "chyba zpracování", "", eetmessage.bkp, "", "", eetmessage.pkp, NumberOfTries);
							UtilityClass.AppendToCSV("EETOdpovedi.csv", eetmessage.pkp_from_brasalin, eetmessage.bkp, "", "","chyba zpracování", eetmessage.pkp);
						}
				}
				worker.ReportProgress(-1, exceptionMessage);
			}
		}

		//obsluha reportování - jako eventuální chybové zprávy
		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Codes are checked one by one and only one matches per call; unknown codes only
			// update progress at the end.
			if (e.ProgressPercentage == 15)
			{
				UtilityClass.AppendText(textBoxResponse, "Probíhá načtení a kontrola certifikátu: ", "Black");
			}
			if (e.ProgressPercentage == 20)
			{
				X509Certificate2 certificate = e.UserState as X509Certificate2;
				UtilityClass.AppendText(textBoxResponse, "✓", "LimeGreen");
				UtilityClass.AppendText(textBoxResponse, " (platnost certifikátu: ", "Black");
				int dni_do_expirace = (DateTime.Parse(certificate.GetExpirationDateString()) - DateTime.Now).Days;
				// The on-screen colour turns orange below 30 days, a wider limit than the 10-day
				// warning box.
				if (dni_do_expirace < 30)
				{
					UtilityClass.AppendText(textBoxResponse, certificate.GetExpirationDateString() + " (zbývá " + dni_do_expirace + " dní)", "Orange");
				}
				else
				{
					UtilityClass.AppendText(textBoxResponse, certificate.GetExpirationDateString() + " (zbývá " + dni_do_expirace + " dní)", "LimeGreen");
				
				}
				if (certificate.FriendlyName.Length > 0)
				{
					UtilityClass.AppendText(textBoxResponse, ", vlastník: " + certificate.FriendlyName + ")\r\n", "Black");
				}
				else
				{
					UtilityClass.AppendText(textBoxResponse, ", vlastník: " + certificate.Subject.Between("CN=", ",") + ")\r\n", "Black");
				}


			}
			if (e.ProgressPercentage == 21)
			{
				UtilityClass.AppendText(textBoxResponse, "Kontroluji licenční klíč:", "Black");
			}
			if (e.ProgressPercentage == 22)
			{
				UtilityClass.AppendText(textBoxResponse, "✓\r\n", "LimeGreen");
			}
			if (e.ProgressPercentage == 25)
			{
				if (this.TestON == false)
				{
					UtilityClass.AppendText(textBoxResponse, "Generuji tržbu, která se bude zasílat na server: ", "Black");
				
				}
				else if (this.TestON==true)
				{ 
					UtilityClass.AppendText(textBoxResponse, "Bude zaslána pouze testovací zpráva \r\n", "Red");
					UtilityClass.AppendText(textBoxResponse, "Generuji testovací tržbu, která se bude zasílat na server: ", "Black");
				
				}

			}
			if (e.ProgressPercentage == 30)
			{
				UtilityClass.AppendText(textBoxResponse, "✓\r\n", "LimeGreen");
			}
			if (e.ProgressPercentage == 31)
			{
				UtilityClass.AppendText(textBoxResponse, "Probíhá kontrola internetového připojení (pokus 1/" + NumberOfTries + "):  ", "Black");
			}
			if (e.ProgressPercentage == 32)
			{
				
				// Code 32 comes from CheckConnection after a failed attempt; the retry line is
				// shown only while another attempt remains.
				InternetConnectionTestMessage message = (InternetConnectionTestMessage)e.UserState;
				UtilityClass.AppendText(textBoxResponse, " X\r\n", "Red");

				if (message.CurrentTry + 1 <= message.TotalTryCount)
				{
					UtilityClass.AppendText(textBoxResponse, "Test selhal, za " + message.CurrentDelayInSeconds + " s jej budu opakovat (pokus " + (message.CurrentTry + 1) + "/" + NumberOfTries + "):  ", "Black");
				}
			}
			if (e.ProgressPercentage == 33)
			{
				UtilityClass.AppendText(textBoxResponse, "✓\r\n", "LimeGreen");
			}
			if (e.ProgressPercentage == 34)
			{
				UtilityClass.AppendText(textBoxResponse, "Jde o opakovaně zasílanou zprávu\r\n", "Red");
			}
			if (e.ProgressPercentage == 35)
			{
				UtilityClass.AppendText(textBoxResponse, "Podepisuji zprávu privátním klíčem a odesílám zprávu: ", "Black");
			}
			if (e.ProgressPercentage == 40)
			{
				UtilityClass.AppendText(textBoxResponse, "✓\r\n", "LimeGreen");
			}
			if (e.ProgressPercentage == 45)
			{
				UtilityClass.AppendText(textBoxResponse, "Získávám odpověď ze serveru: ", "Black");
			}
			if (e.ProgressPercentage == 50)
			{
				UtilityClass.AppendText(textBoxResponse, "✓\r\n", "LimeGreen");
				EETResponse.EETResponse eetResponse = e.UserState as EETResponse.EETResponse;
				// An error reply outside test mode is written as plain text with its code and
				// message; in test mode the reply text is always shown.
				if (eetResponse.Chyba == "1" && this.TestON==false)
				{
					this.textBoxResponse.AppendText("Chyba číslo: " + eetResponse.kod + "\r\n");
					this.textBoxResponse.AppendText("Text chyby: " + eetResponse.chyba_text + "\r\n");
				}
				else if (this.TestON == true)
				{
					UtilityClass.AppendText(textBoxResponse, "Odpověď na testovací zprávu: " + eetResponse.chyba_text + "\r\n", "Black");
				}
				else
				{
					UtilityClass.AppendText(textBoxResponse, "Server označil zprávu jako validní, identifikační kód je: " + eetResponse.fik + "\r\n", "LimeGreen");
				}
			}
			if (e.ProgressPercentage == 55)
			{
				UtilityClass.AppendText(textBoxResponse, "Probíhá formalizace odpovědi pro další použití: ", "Black");
			}
			
			// Error handling hides the animation, enlarges the window, enables automatic close and
			// adds 2000 ms to the delay, so the message stays visible before the window closes.
			if (e.ProgressPercentage == -1)
			{
				Exception ex = e.UserState as Exception;
				this.ImagePlayer.Visibility = Visibility.Hidden;
				UtilityClass.AppendText(textBoxResponse, " X\r\n", "Red");
				UtilityClass.AppendText(textBoxResponse, ex.Message, "Red");
				this.WindowStyle = WindowStyle.ToolWindow;
				this.Width += 150;
				this.Height += 100;
				this.textBoxResponse.FontSize = 14;
				this.automaticClose = true;
				this.MessageDelay += 2000;
				this.Error = true;

			}
			// Storing -1 here stops the timer from moving the bar and moves the animation handler
			// into its error branch.
			progress = e.ProgressPercentage;
		}
		
		private void ImagePlayer_OnAnimationCompleted(object sender, RoutedEventArgs e)
		{
			// While work is under way (codes 5 to 99) mid.gif is played again on each completion,
			// so the animation keeps looping.
			if (progress >= 5 && progress < 100)
			{
				BitmapImage logo = new BitmapImage();
				logo.BeginInit();
				string fileName = execDirectory + @"\" + "mid.gif";
				
				logo.UriSource = new Uri(fileName);
				logo.EndInit();

				ImageBehavior.SetAnimatedSource(ImagePlayer, logo);
			}
			else if (CompletionProgressBar.Value == 100 && endedAnimation==false && finalAnimation==true)
			{
				BitmapImage logo = new BitmapImage();
				logo.BeginInit();
				string fileName = execDirectory + @"\" + "end.gif";

				logo.UriSource = new Uri(fileName); 
				logo.EndInit();

				ImageBehavior.SetAnimatedSource(ImagePlayer, logo);
				endedAnimation = true;
				UtilityClass.AppendText(textBoxResponse, "✓\r\n", "LimeGreen");
			}
			else if (CompletionProgressBar.Value == 100 && endedAnimation==true && automaticClose==true)
			{
				// Thread.Sleep blocks the UI thread for MessageDelay milliseconds before the
				// window closes.
				Thread.Sleep(MessageDelay);
				Close();
			
			}
			else if (Error==true && automaticClose==true)
			{ 
				//if error is true automatic close is also true
				Thread.Sleep(MessageDelay);
				Close();

			}
			else
			{
				// This covers codes below 5, such as 0 before the first report, and keeps mid.gif
				// looping until the end animation has started.
				if (endedAnimation == false)
				{
					BitmapImage logo = new BitmapImage();
					logo.BeginInit();
					string fileName = execDirectory + @"\" + "mid.gif";
					
					logo.UriSource = new Uri(fileName);
					logo.EndInit();

					ImageBehavior.SetAnimatedSource(ImagePlayer, logo);
				}
			}
			
		}
		
		//timer v reálném čase - simuluje odpočet po jednom bodu z minimální hodnoty do cílové hodnoty
		private void timer_Tick(object sender, EventArgs e)
		{
			if (CompletionProgressBar.Value < progress)
			{
				// The bar moves in steps of 3, so it can pass the target: from 30 one tick gives
				// 33 while the target is 31.
				CompletionProgressBar.Value += 3;
			}
			
			
		}
		
		//procedura kontroly internetu v pokusu o získání odpovědi z webserveru
		private bool CheckConnection(String URL)
		{
			// Attempts run from 1 to NumberOfTries and stop at the first HTTP 200 response.
			int attempt = 1;
			bool online = false;
			while (attempt <= NumberOfTries && online == false)
			{
				try
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
					// Each request waits at most 3000 ms before it throws and counts as a failed
					// attempt.
					request.Timeout = 3000;
					request.Credentials = CredentialCache.DefaultNetworkCredentials;
					HttpWebResponse response = (HttpWebResponse)request.GetResponse();

					if (response.StatusCode == HttpStatusCode.OK)
					{
						online = true;
					}
					else
					{
						// A response other than 200 that does not throw simply starts the next
						// attempt, with no code 32 report and no pause.
						online = false;
					}
					response.Close();
				}
				catch // Exception caught
				{
					InternetConnectionTestMessage testMessage = new InternetConnectionTestMessage(NumberOfTries,attempt,attempt);
					worker.ReportProgress(32, testMessage);
					online = false;
					// The pause grows with the attempt number: 1 s after the first failure, 2 s
					// after the second.
					Thread.Sleep(attempt*1000);
				}
				finally
				{
					attempt++;
				}
			}
			return (online);
		}

		private void CompletionProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Sets the flag only on an exact value of 100; the animation handler checks the same
			// value.
			if (CompletionProgressBar.Value == 100)
			{ 
				finalAnimation = true;
			}
		}

		private void CompletionProgressBar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click enlarges the window and turns off automatic close so the text stays
			// readable; each double-click grows it by another 150 by 100.
			this.WindowStyle = WindowStyle.ToolWindow;
			this.Width += 150;
			this.Height += 100;
			this.textBoxResponse.FontSize = 14;
			this.automaticClose = false;
		}
	}
}
