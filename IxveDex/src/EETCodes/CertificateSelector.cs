namespace IxveDex.EETCodes
{
    using IxveDex.UtilityClasses;
    using System;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Třída obsahující funkce pro vybrání certifikátu z certificate store  
    /// </summary>  
    public static class CertificateSelector
    {
        /// <summary>
        /// Funkce vrací certifikát pro podepisování EET transakcí
        /// </summary>
        /// <param name="certificateIndentification">Identifikátor certifikátu - buď jeho nazev nebo platné CN, pokud hledáme mezi všemi certifikáty</param>
        /// <param name="manualCertificateSelection">True, pokud chceme zobrazit dialog s výběrem jednotlivých certifikátu</param>
        /// <exception cref="System.Exception">Exception objekt</exception>
        /// <returns>X509Cert objekt, na kterém je možné volat funkci získání privátního klíče</returns>
        public static X509Certificate2 GetCertificate(string certificateIndentification, bool manualCertificateSelection)
        {
            X509Certificate2 taxpayerCert = null;
            X509Store store = null;

            try
            {
                Logger.LogMessage("CertificateSelector.GetCertificate", "Otevření certificate store, příprava certificate collections");

                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // OpenExistingOnly fails if the personal store does not exist instead of creating
                // it.
                store.Open(OpenFlags.OpenExistingOnly);

                // Možná bude vráceno více certifikátů, co se zobrazí v OS, vše je předepnutí kolekce pro další selectování
                X509Certificate2Collection col = new X509Certificate2Collection();

                // Prohledávaná kolekce certifikátů - prohledává operační systém
                X509Certificate2Collection storeCertificates = store.Certificates;

                // výběr certifikátu - ptá se uživatele
                if (manualCertificateSelection)
                {
                    Logger.LogMessage("CertificateSelector.GetCertificate", "Výběr proběhne ručně, řazení je podle data");
                    // projde nalezené a zařadí do kolekce, která se vrací jako výstup funkce
                    col = X509Certificate2UI.SelectFromCollection(storeCertificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false), "Podpis", "Vyberte certifikát", X509SelectionFlag.SingleSelection);
                    Logger.LogMessage("CertificateSelector.GetCertificate", "V pořádku vybráno");
                }
                else
                {
                    Logger.LogMessage("CertificateSelector.GetCertificate", "Výběr proběhne automaticky podle zadaného identifikátoru: " + certificateIndentification);
                    X509Certificate2 foundCertificate = new X509Certificate2();
                    // Hledání v kolekci, eliminuje certifikáty pro akt. den, máme 1 certifikát.
                    try
                    {
                        foreach (var act in store.Certificates)
                        {
                            //hledání certifikátu podle jména - neověřuje se idetita vystavitele
                            if (act.FriendlyName.Equals(certificateIndentification) == true && act.NotBefore < DateTime.Now && act.NotAfter > DateTime.Now)
                            {
                                foundCertificate = act;
                                break;
                            }
                            //hledání certifikátu, v případě, že nebude nalezen jménem, hledá se podle CN = certificateIndentification - neověřuje se identita
                            else
                            {
                                // Fallback match by substring of the full subject name, so an
                                // identifier that appears anywhere in it matches, not only the CN
                                // value.
                                if (act.GetName().Contains(certificateIndentification) == true && act.NotBefore < DateTime.Now && act.NotAfter > DateTime.Now)
                                {
                                    foundCertificate = act;
                                }
                            }
                        }
                        // A default-constructed X509Certificate2 has no handle, so reading
                        // FriendlyName on it throws; that lands in the catch below and produces
                        // the same not-found message.
                        if (foundCertificate.FriendlyName == null)
                            throw new Exception("Nebyl nalezen žádný certifikát\r\n Vyhledávaný certifikát: " + certificateIndentification);
                    }
                    catch
                    {
                        // Any failure during the search, including the one above, is reported
                        // uniformly as "not found".
                        throw new Exception("Nebyl nalezen žádný certifikát\r\n Vyhledávaný certifikát: " + certificateIndentification);
                    }
                    //nalezní certifikát se zapíše do kolekce která se používá dal
                    col.Add(foundCertificate);
                }

                // The dialog can return an empty collection when the user cancels; then nothing is
                // assigned and the method returns null without throwing.
                if (col != null && col.Count == 1)
                {
                    // Nastavíme certifikát, kterej budem používat :-)
                    taxpayerCert = col[0];
                    Logger.LogMessage("CertificateSelector.GetCertificate", "Certifikát byl vybrán: " + string.Format("Nazev certifikátu={0}, Platnost do={1}, Vydavatel={2}", taxpayerCert.FriendlyName, taxpayerCert.GetExpirationDateString(), taxpayerCert.IssuerName.Name));

                    // Signing later exports the private key, so a certificate without one is
                    // rejected here rather than at signing time.
                    if (taxpayerCert.HasPrivateKey == false)
                    {
                        throw new Exception("Certifikát neobsahuje privátní klíč. Nelze podepsat zprávu.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every inner exception is rewrapped with only its message, so the original type
                // and stack trace are lost to callers.
                throw new Exception("Chyba při výběru certifikátu:" + ex.Message);
            }
            finally
            {
                if (store != null)
                    store.Close();
            }
            return taxpayerCert;
        }
    }
}
