/*
 * Finds one certificate in the current user's personal store, either through the Windows selection
 * dialog showing currently valid certificates or automatically by serial number or subject text. A
 * certificate that is found but lacks a private key is rejected. Every failure inside is rethrown
 * as a plain Exception with only a prefixed message, and the store is closed in the finally block
 * whatever happens.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;


namespace FentaRa.CSSZBrasalin.UtilityClasses
{
	public static class CertificateSelector
	{
		public static X509Certificate2 GetCertificate(string certificateIndentification, bool manualCertificateSelection)
		{
			X509Certificate2 Certificate = null;
			X509Store MyStore = null;
			try
			{
				Logger.LogMessage("CertificateSelector.GetCertificate", "Otevření certificate store, příprava certificate collections");
				MyStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
				// OpenExistingOnly makes Open fail instead of creating the store if it does not
				// exist.
				MyStore.Open(OpenFlags.OpenExistingOnly);
				X509Certificate2Collection SelectedCertificate = new X509Certificate2Collection();
				X509Certificate2Collection MyCollection = MyStore.Certificates;
				if (manualCertificateSelection == true)
				{


					Logger.LogMessage("CertificateSelector.GetCertificate", "Výběr proběhne ručně, řazení je podle data");

					// FindByTimeValid with validOnly false filters by validity dates only, without
					// checking chain trust.
					X509Certificate2Collection FilteredCollection = MyCollection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
					// If the user cancels, the returned collection is empty, the Count check below
					// fails, and the method returns null without throwing.
					SelectedCertificate = X509Certificate2UI.SelectFromCollection(FilteredCollection, "Podpis", "Vyberte certifikát", X509SelectionFlag.SingleSelection);
					Logger.LogMessage("CertificateSelector.GetCertificate", "V pořádku vybráno");
				}
				else
				{
					Logger.LogMessage("CertificateSelector.GetCertificate", "Výběr proběhne automaticky podle zadaného identifikátoru: " + certificateIndentification);

					// The empty placeholder stays in place when no store certificate qualifies,
					// and that case is turned into the not-found exception below.
					X509Certificate2 requiredCert = new X509Certificate2();
					try
					{
						var items = MyStore.Certificates.GetEnumerator();
						while (items.MoveNext())
						{

							X509Certificate2 item = items.Current;
							// The serial match ignores case and the identifier's surrounding
							// whitespace. The subject match is a case-sensitive substring test.
							// Only currently valid certificates qualify. A serial match ends the
							// search; of several subject matches, the last one enumerated wins.
							if (item.SerialNumber.ToUpper().Equals(certificateIndentification.Trim().ToUpper()) && item.NotBefore < DateTime.Now && item.NotAfter > DateTime.Now)
							{
								requiredCert = item;
								break;
							}
							else if (item.GetName().Contains(certificateIndentification) && item.NotBefore < DateTime.Now && item.NotAfter > DateTime.Now)
								requiredCert = item;


						}
						if (requiredCert.Subject == null)
						{
							throw new Exception("Nebyl nalezen žádný certifikát" + Environment.NewLine + " Vyhledávaný certifikát: " + certificateIndentification);
						}
					}
					catch
					{
						// This catch replaces any exception from the search, including the one
						// thrown just above, with the same not-found message, which the outer
						// catch then prefixes again.
						throw new Exception("Nebyl nalezen žádný certifikát" + Environment.NewLine + " Vyhledávaný certifikát: " + certificateIndentification);

					}

					SelectedCertificate.Add(requiredCert);
				}

				// Only exactly one selected certificate is accepted; any other count leaves
				// Certificate null.
				if (SelectedCertificate != null && SelectedCertificate.Count == 1)
				{

					Certificate = SelectedCertificate[0];
					Logger.LogMessage("CertificateSelector.GetCertificate", "Certifikát byl vybrán: " + string.Format("Nazev certifikátu={0}, Platnost do={1}, Vydavatel={2}", Certificate.FriendlyName, Certificate.GetExpirationDateString(), Certificate.IssuerName.Name));
					if (!Certificate.HasPrivateKey)
					{
						// The caller signs and decrypts with this certificate, both of which need
						// the private key.
						throw new Exception("Certifikát neobsahuje privátní klíč. Nelze podepsat zprávu.");
					}
				}


			}
			catch (Exception ex)
			{

				// Only ex.Message is carried forward, so the inner exception's type and stack
				// trace are not passed on.
				throw new Exception("Chyba při výběru certifikátu:" + ex.Message);
			}
			finally
			{
				if (MyStore != null)
					MyStore.Close();
			}


			return Certificate;
		}
	}


}
