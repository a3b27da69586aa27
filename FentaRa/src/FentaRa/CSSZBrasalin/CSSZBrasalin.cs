/*
 * Parses command-line options, then either submits a filing or polls for a reply over HTTP POST.
 * For a submission, the input XML has the signing certificate inserted where its placeholder
 * appears. It is then GZip-compressed and CMS-enveloped for a recipient certificate read from a
 * file, and signed separately as a detached CMS signature. Both Base64 strings are substituted
 * into a govtalk.xml template and posted to "/submission". For a poll, the input file is posted
 * unchanged to "/poll", and any Base64 Data element in the reply is decrypted and decompressed as
 * its attributes require, then appended to the reply's root. Each run that reaches a message type
 * of "e" or "i" leaves the sent text in MessageForCSSZ.xml, and a certificate obtained in either
 * path is summarised in FentaRa.exp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security.Cryptography.Pkcs;
using FentaRa.GlobalClasses;
using Fclp;
using System.Xml;
using FentaRa.CSSZBrasalin.UtilityClasses;
namespace FentaRa.CSSZBrasalin
{
	public static class CSSZBrasalin
	{
		/// <summary>
		/// Type "e" submits a filing and type "i" polls for a reply. Both save the gateway's XML
		/// response to the -o path when it is given.
		/// </summary>
		public static void CSSZBrasalinProcess(string[] args)
		{
			string InputFilePath = "";
			string ResultPath = "";
			string CertificateFriendlyName = "";
			string TypeOfMessage = "";
			// A relative path, so it is resolved against the working directory unless -s gives
			// another file.
			string CSSZCertPath = "csszvrepcert.cer";
			// This is the base address only: "/submission" or "/poll" is appended later, so a -u
			// value ending in a slash would produce a doubled slash.
			string CSSZUrl = "https://epodani.cssz.cz/VREP";
			var p = new FluentCommandLineParser();
			// -t and -i are required; if either is missing, Parse reports errors and control goes
			// to the error-report branch at the end, with no network call.
			p.Setup<string>('t', "typeOfMessage").Callback(record => TypeOfMessage = record).Required();
			p.Setup<string>('i', "xmlInputPath").Callback(record => InputFilePath = record).Required();
			// The -c value is the identifier CertificateSelector matches against store serial
			// numbers or subject names.
			p.Setup<string>('c', "certSerialNumber").Callback(record => CertificateFriendlyName = record);
			p.Setup<string>('o', "xmlOutputPath").Callback(record => ResultPath = record);

			p.Setup<string>('s', "csszCertPath").Callback(record => CSSZCertPath = record);
			p.Setup<string>('u', "csszUrl").Callback(record => CSSZUrl = record);
			var result = p.Parse(args);
			if (!result.HasErrors)
			{
				X509Certificate2 csszCert = null;
				// A non-empty -c triggers a lookup now. Without -c, type "e" always opens the
				// selection dialog, while type "i" defers selection until an encrypted Data
				// element actually needs a certificate.
				if (CertificateFriendlyName.Length > 0)
				{
					bool manualCertificateSelection = true;

					// Example: -c "  " has Length 2 but trims to empty, so manual selection stays
					// true and the dialog opens instead of a search for blanks.
					if (CertificateFriendlyName.Trim().Length > 0) { manualCertificateSelection = false; } else { manualCertificateSelection = true; }
					csszCert = CertificateSelector.GetCertificate(CertificateFriendlyName, manualCertificateSelection);
				}
				else if (TypeOfMessage.Trim().ToLower() == "e")
				{
					bool manualCertificateSelection = true;
					csszCert = CertificateSelector.GetCertificate(CertificateFriendlyName, manualCertificateSelection);
				}

				if (TypeOfMessage.Trim().ToLower() == "e")
				{
					// GetCertificate returns null when the user cancels the dialog, which is why
					// the null check is needed before signing.
					if (csszCert == null)
						throw new Exception("CSSZ Chyba: Zprávu nelze podepsat, služba nemá certifikát");
					// This certificate is only the encryption recipient; it is loaded from the
					// file, not from the user's store, and needs no private key.
					X509Certificate2 ecert = new X509Certificate2(CSSZCertPath);

					//Read transfer message
					FileStream outputTransferFileStream = new FileStream(InputFilePath, FileMode.Open, FileAccess.ReadWrite);
					StreamReader outputTransferReader = new StreamReader(outputTransferFileStream);
					// The raw text is read first so the placeholder can be replaced before the
					// file is parsed as XML.
					string outputTransferFileContent = outputTransferReader.ReadToEnd();
					outputTransferReader.Close();
					outputTransferFileStream.Close();
					//Check if message has variable for certificate insert
					if (outputTransferFileContent.Contains("CertificateHere"))
					{
						// Every "CertificateHere" occurrence becomes the DER-encoded public
						// signing certificate in Base64, and the input file itself is rewritten on
						// disk with the result.
						byte[] certBytes = csszCert.Export(X509ContentType.Cert);
						string certBase64String = Convert.ToBase64String(certBytes);
						outputTransferFileContent = outputTransferFileContent.Replace("CertificateHere", certBase64String);
						// FileMode.Create truncates the existing file, so it holds exactly the
						// replaced content afterwards.
						FileStream outfs = new FileStream(InputFilePath, FileMode.Create, FileAccess.ReadWrite);
						StreamWriter sw = new StreamWriter(outfs);
						sw.Write(outputTransferFileContent);
						sw.Flush();
						sw.Close();
						outfs.Close();
					}
					// Loading and then calling ToString reformats the XML and leaves out the XML
					// declaration; those reformatted UTF-8 bytes are what gets compressed and
					// signed.
					XDocument transferMessage = XDocument.Load(InputFilePath);

					byte[] transferMessageBytes = Encoding.UTF8.GetBytes(transferMessage.ToString());
					// The data is compressed and then encrypted, but the signature on the next
					// lines covers the uncompressed UTF-8 bytes, so a receiver must decrypt and
					// decompress before verifying.
					byte[] transferMessageCompressedBytes = UtilityClasses.UtilityClass.Compress(ref transferMessageBytes);
					byte[] transferReceiversPublicKeyEncryptedBytes = UtilityClasses.UtilityClass.Encrypt(ref transferMessageCompressedBytes, ref ecert);
					byte[] transferSignerSignatureBytes = UtilityClasses.UtilityClass.Sign(ref transferMessageBytes, ref csszCert);
					string _transferMessageBase64String = Convert.ToBase64String(transferReceiversPublicKeyEncryptedBytes);
					string _signatureBase64String = Convert.ToBase64String(transferSignerSignatureBytes);

					//Create UnderlyingTransferMessageGovTalk
					XDocument transferUnderlyingGovTalk = XDocument.Load("govtalk.xml");
					string govTalkMessage = transferUnderlyingGovTalk.ToString();
					govTalkMessage = govTalkMessage.Replace("SignatureHere", _signatureBase64String).Replace("DataHere", _transferMessageBase64String);


					// WriteAllText replaces any earlier copy, so the file always holds the most
					// recent outgoing envelope.
					File.WriteAllText("MessageForCSSZ.xml", govTalkMessage);
					string uri = CSSZUrl + "/submission";
					string responseXMLstring = UtilityClasses.UtilityClass.GetReponse(govTalkMessage, uri);
					// The reply must be well-formed XML; Parse throws otherwise, and then nothing
					// is saved and FentaRa.exp is not written.
					XDocument responseXMLDocument = XDocument.Parse(responseXMLstring);
					// Without -o, the response is parsed but not kept anywhere.
					if (ResultPath.Length > 0)
						responseXMLDocument.Save(ResultPath);
                }
				else if (TypeOfMessage.Trim().ToLower() == "i")
				{
					// Each step of this branch appends a timestamped line to the shared
					// GlobalUtilityClass.ExceptionStringBuilder.
					GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Zvolen typ i"));
					// The poll request is sent verbatim: no signing, encryption or template is
					// applied on this path.
					string requestString = File.ReadAllText(InputFilePath);
					GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "Načtena zpráva z " + InputFilePath));
					File.WriteAllText("MessageForCSSZ.xml", requestString);
					GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Zapsána zpráva do MessageForCSSZ.xml"));
					string uri = CSSZUrl + "/poll";
					GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "Další krok je odeslání zprávy na CSSZ a přijetí odpovědi"));
					string response = UtilityClasses.UtilityClass.GetReponse(requestString, uri);
					GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "ResponsePoll je:" + response));
					GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "Parsuji responsePoll do XDocumentu"));
					XDocument xResponse = XDocument.Parse(response);
					string returnMessage = "";
					GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Hledám descendat Data"));
					// The match is by local name in any namespace at any depth; SingleOrDefault
					// throws InvalidOperationException if the reply holds more than one Data
					// element.
					XElement Data = xResponse.Descendants().SingleOrDefault(x => x.Name.LocalName == "Data");
					if (Data != null)
					{
						GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Descendant 'Data' nalezen"));

						List<string> atts = new List<string>();
						GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Získávám seznam atributů z descendantu 'Data'"));
						foreach (var a in Data.Attributes())
						{
							// Names are lowercased so that "encryptionAlgorithm" or "Compression"
							// match below. Name.ToString includes a namespace as "{ns}name", so a
							// namespaced attribute would not match.
							atts.Add(a.Name.ToString().ToLower());
						}

						GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Převádím zprávu na byte array z Base64"));
						// The element text must be valid Base64, or FromBase64String throws
						// FormatException.
						byte[] dataBytes = Convert.FromBase64String(Data.Value);

						// Only the presence of the attributes matters, not their values.
						// Decryption runs before decompression, reversing the order used when
						// submitting.
						if (atts.Contains("encryptionalgorithm"))
						{
							GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Data obsahují encryptionAlgorithm atribut budu desifrovat"));
							if (csszCert == null)
							{
								GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Certifikát je null, zobrazím dialog pro jeho vybrání"));
								bool manualCertificateSelection = true;
								// A certificate chosen here also makes the FentaRa.exp block run
								// after this branch.
								csszCert = CertificateSelector.GetCertificate(CertificateFriendlyName, manualCertificateSelection);
								if (csszCert == null)
									throw new Exception("CSSZ Chyba: Zprávu nelze dešifrovat, služba nemá certifikát");
								GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Certifikát vybrán"));
							}
							GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Desifruji zprávu v bajtech"));
							dataBytes = UtilityClasses.UtilityClass.Decrypt(ref dataBytes, ref csszCert);
						}
						if (atts.Contains("compression"))
						{
							GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Zpráva obsahuje atribut komprese, proběhne dekomprese dat"));
							dataBytes = UtilityClasses.UtilityClass.Decompress(ref dataBytes);
						}

						GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Převádím zprávu z byte array do řetězec"));
						// Decompress returns an empty array for empty input or empty output, which
						// yields an empty string and skips the append below.
						returnMessage = System.Text.Encoding.UTF8.GetString(dataBytes);
						if (returnMessage.Length > 0)
						{
							GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Přidávám zprávu (message) do existujícího XML"));
							// The decoded payload must be a single XML element. It becomes the
							// last child of the reply root, so the saved file holds both the
							// original Base64 Data and its decoded form.
							XElement returnXML = XElement.Parse(returnMessage);

							xResponse.Root.Add(returnXML);
						}
						GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Ukládám result do XML:" + ResultPath));
						if (ResultPath.Length > 0)
							xResponse.Save(ResultPath);
					}
					else
					{
						GlobalUtilityClass.ExceptionStringBuilder.AppendLine(string.Format("{0} # {1}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), "CSSZBrasalin: Ukládám result do XML:" + ResultPath));
						if (ResultPath.Length > 0)
							xResponse.Save(ResultPath);
					}

				}
				else
				{
					// Any other type, after trimming and ignoring case, ends here, and FentaRa.exp
					// is not written.
					throw new NotImplementedException("CSSZ Chyba: Chybny parametr typu zpravy. Akceptovatelne jsou pouze typu e=export nebo i=import");
				}
				// Overwrites FentaRa.exp in the working directory with
				// "subject;today;expiry;serial;version", with dates as dd.MM.yyyy. The expiry
				// string is parsed using the current culture.
				if (csszCert != null)
				{
					FileStream expFileStream = new FileStream("FentaRa.exp", FileMode.Create, FileAccess.Write);
					StreamWriter swExp = new StreamWriter(expFileStream);
					// The expiry text is parsed in the current culture and reformatted; a string
					// that culture cannot parse throws FormatException after the response has
					// already been saved.
					swExp.WriteLine(csszCert.Subject + ";" + DateTime.Now.ToString("dd.MM.yyyy") + ";" + DateTime.Parse(csszCert.GetExpirationDateString()).ToString("dd.MM.yyyy") + ";" + csszCert.SerialNumber + ";" + UtilityClasses.UtilityClass.getRunningVersion());
					swExp.Flush();
					swExp.Close();
					expFileStream.Close();
				}

			}
			else
			{
				// The error document is only written if -o was captured; otherwise a parse failure
				// leaves no output at all.
				if (ResultPath.Length > 0)
				{
					XmlDocument xd = new XmlDocument();
					xd.LoadXml("<codeResult><result>Error</result><exception>" + result.ErrorText + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClasses.UtilityClass.getRunningVersion() + "</version></codeResult>");

					// A null encoding makes XmlTextWriter write UTF-8, and Formatting.Indented
					// lays the result out over several lines.
					XmlTextWriter xtw = new XmlTextWriter(ResultPath, null);
					xtw.Formatting = Formatting.Indented;
					xd.Save(xtw);
					xtw.Close();

				}

			}


		}

	}
}
