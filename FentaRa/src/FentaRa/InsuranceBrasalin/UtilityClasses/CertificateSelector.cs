/*
 * Finds the signing certificate in the current user's personal store, either through a Windows
 * selection dialog or by matching an identifier. Both paths fill one collection, and a certificate
 * is returned only when that collection holds exactly one entry that carries a private key.
 * Failures inside are rethrown as a single Exception whose message starts with a selection-error
 * prefix. The store is closed in every case.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace FentaRa.InsuranceBrasalin.UtilityClasses
{
    public static class CertificateSelector
    {

        public static X509Certificate2 GetCertificate(string certificateIndentification, bool manualCertificateSelection)
        {
            X509Certificate2 certToReturn = null;
            X509Store store = null;

            try
            {
                Logger.LogMessage("CertificateSelector.GetCertificate", "Otevření certificate store, příprava certificate collections");

                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // With OpenExistingOnly, the open fails instead of creating the store when it does
                // not exist.
                store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection SelectedCertificate = new X509Certificate2Collection();

                X509Certificate2Collection coll = store.Certificates;

                if (manualCertificateSelection)
                {
                    Logger.LogMessage("CertificateSelector.GetCertificate", "Výběr proběhne ručně, řazení je podle data");

                    // Only certificates valid at the current time are offered; passing false for
                    // validOnly means chain trust is not checked.
                    X509Certificate2Collection FilteredCollection = coll.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                    // Cancelling the dialog leaves the collection empty, and the method then
                    // returns null without throwing.
                    SelectedCertificate = X509Certificate2UI.SelectFromCollection(FilteredCollection, "Podpis", "Vyberte certifikát", X509SelectionFlag.SingleSelection);
                    Logger.LogMessage("CertificateSelector.GetCertificate", "V pořádku vybráno");

                }
                else
                {
                    Logger.LogMessage("CertificateSelector.GetCertificate", "Výběr proběhne automaticky podle zadaného identifikátoru: " + certificateIndentification);

                    // This is an empty placeholder, replaced only by a matching certificate that
                    // is currently valid.
                    X509Certificate2 _tempCert = new X509Certificate2();

                    try
                    {
                        // A serial number match ends the scan; otherwise the last subject match
                        // wins. The serial comparison ignores case and surrounding spaces in the
                        // identifier. The subject substring match is case-sensitive and untrimmed.
                        // Validity is strictly between NotBefore and NotAfter in local time.
                        foreach (X509Certificate2 _cert in store.Certificates)
                        {
                            if ((_cert.SerialNumber.ToUpper().Equals(certificateIndentification.Trim().ToUpper()))
                                && ((_cert.NotBefore < DateTime.Now && _cert.NotAfter > DateTime.Now)))
                            {
                                _tempCert = _cert;
                                break;
                            }
                            else if (_cert.GetName().Contains(certificateIndentification)
                                && ((_cert.NotBefore < DateTime.Now && _cert.NotAfter > DateTime.Now)))
                            {
                                _tempCert = _cert;
                            }
                        }
                        // This check catches the case where the scan found nothing and the
                        // placeholder is still in place.
                        if (_tempCert.Subject == null)
                        {
                            throw new Exception("Nebyl nalezen žádný certifikát\r\n " +
                                    "Vyhledávaný certifikát: " + certificateIndentification);
                        }
                    }
                    catch
                    {
                        // Any failure during the scan, including the one thrown just above,
                        // becomes this same not-found message.
                        throw new Exception("Nebyl nalezen žádný certifikát\r\n " +
                                    "Vyhledávaný certifikát: " + certificateIndentification);
                    }
                    SelectedCertificate.Add(_tempCert);
                }


                // After the automatic path the count is 1; after the dialog, which allows only a
                // single pick, it is 0 or 1.
                if (SelectedCertificate != null && SelectedCertificate.Count == 1)
                {
                    certToReturn = SelectedCertificate[0];
                    Logger.LogMessage("CertificateSelector.GetCertificate", "Certifikát byl vybrán: " + string.Format("Nazev certifikátu={0}, Platnost do={1}, Vydavatel={2}", certToReturn.FriendlyName, certToReturn.GetExpirationDateString(), certToReturn.IssuerName.Name));

                    // This exception is thrown inside the try, so the catch below rethrows it with
                    // the prefix added.
                    if (!certToReturn.HasPrivateKey)
                    {
                        throw new Exception("Certifikát neobsahuje privátní klíč. Nelze podepsat zprávu.");
                    }
                }


            }

            catch (Exception ex)
            {
                // Only the message is kept and the inner exception is not attached. A not-found
                // error, for example, reads as the prefix followed by the not-found text.
                throw new Exception("Chyba při výběru certifikátu:" + ex.Message);

            }
            finally
            {
                if (store != null)
                    store.Close();
            }

            return certToReturn;

        }
    }
}
