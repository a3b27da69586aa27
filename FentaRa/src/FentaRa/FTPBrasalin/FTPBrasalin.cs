/*
 * Uploads one local file to a server, reading connection settings from the XML file named by -i
 * and writing a small codeResult XML to the -o path when given. With UseSFTP 0 the upload uses
 * FtpWebRequest STOR, with TLS when the URL contains "ftps". Otherwise it uses SSH.NET SFTP with
 * password authentication on port 22. FTP failures propagate as exceptions, while SFTP failures
 * are caught and reported as an Error result. getSftpConnectionUsingPublicKey builds a key-file
 * ConnectionInfo through privateKeyObject.
 */
using Fclp;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using MailerService.UtilityClasses;
using Renci.SshNet;

namespace FentaRa.FTPBrasalin
{
	public static class FTPBrasalin
	{
		public static void FTPBrasalinProcess(string[] args)
		{
			string InputFilePath = "";
			string ResultPath = "";
			string login = "";
			string pwd = "";
			string URL = "";
			string LocalFilePath = "";
			string FTPFilePath = "";
			int useSFTP = 0;
			var p = new FluentCommandLineParser();

			p.Setup<string>('i', "xmlInputPath").Callback(record => InputFilePath = record).Required();
			p.Setup<string>('o', "xmlOutputPath").Callback(record => ResultPath = record);
			var result = p.Parse(args);
			if (!result.HasErrors)
			{
				// The path is trimmed before loading, so surrounding spaces in -i do not matter.
				XDocument doc = XDocument.Load(InputFilePath.Trim());
				// Only unqualified FTPConfig elements match. All their descendants at any depth
				// are scanned with case-sensitive names, a repeated setting keeps its last value,
				// and a missing setting keeps its default: empty text, or 0 for UseSFTP.
				foreach (XElement el in doc.Descendants("FTPConfig"))
				{
					foreach (XElement d in el.Descendants())
					{
						

						if (d.Name == "URL")
							URL = d.Value;

						if (d.Name == "UserName")
							login = d.Value;

						if (d.Name == "Password")
							pwd = d.Value;

						if (d.Name == "LocalFilePath")
							LocalFilePath = d.Value;

						if (d.Name == "FTPFilePath")
							FTPFilePath = d.Value;

						if (d.Name == "UseSFTP")
							useSFTP = Convert.ToInt32(d.Value);
					}
				}
				if (useSFTP == 0)
				{
					Uri uri = new Uri(URL.Replace("ftps", "ftp") + "/" + FTPFilePath);
					FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(uri);
					ftpWebRequest.Method = "STOR";
					// TLS is decided from the original URL, ignoring case, because the scheme was
					// rewritten to ftp just above.
					ftpWebRequest.EnableSsl = URL.ToUpper().Contains("FTPS");
					ftpWebRequest.UsePassive = true;
					// This callback is process-wide through ServicePointManager, and it accepts a
					// server certificate only when there are no SSL policy errors.
					ServicePointManager.ServerCertificateValidationCallback =
						delegate (object s, X509Certificate certificate,
						 X509Chain chain, SslPolicyErrors sslPolicyErrors)
						{ return sslPolicyErrors == SslPolicyErrors.None; };
					NetworkCredential networkCredential = new NetworkCredential(login, pwd);
					ftpWebRequest.Credentials = networkCredential;
					// The whole file is read into memory, and its size becomes the declared upload
					// length.
					byte[] data = File.ReadAllBytes(LocalFilePath);
					ftpWebRequest.ContentLength = data.Length;
					using (Stream requestStream = ftpWebRequest.GetRequestStream())
						requestStream.Write(data, 0, data.Length);
					FtpWebResponse ftpResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
					if (ResultPath.Length > 0)
					{
						StreamWriter sw = new StreamWriter(ResultPath);
						// The result field carries the server's status description from the FTP
						// reply.
						sw.WriteLine("<codeResult><result>" + ftpResponse.StatusDescription + "</result >"+"<datetime>" + DateTime.Now.ToString() + "</datetime><version> " + MailerService.UtilityClasses.UtilityClass.getRunningVersion()?.ToString() + " </version><protocol>FTP</protocol></codeResult> ");
						sw.Close();
						sw.Dispose();
					}
					ftpResponse.Close();
				}
				else
				{
					string xreason = "";
					try
					{
						// URL is passed straight through as the host name on port 22, so for SFTP
						// it must hold a host name or address, not a URI.
						using (SftpClient client = new SftpClient(getSftpConnectionUsingPassword(URL, login, 22, pwd)))
						{
							client.Connect();
							using (FileStream fs = new FileStream(LocalFilePath, FileMode.Open))
							{
								client.BufferSize = 1024;
								// The stream is uploaded to FTPFilePath as the remote path, in
								// 1024-byte buffers.
								client.UploadFile(fs, FTPFilePath);
							}
							client.Dispose();
						}

					}
					catch (Exception e)
					{
						// Only the message is kept; it marks the run as failed for the result file
						// below, and it is not rethrown.
						xreason = e.Message;
					}
					if (ResultPath.Length > 0)
					{
						StreamWriter sw = new StreamWriter(ResultPath);
						if (xreason=="")
						{
							sw.WriteLine("<codeResult><result>Success</result><datetime>" + DateTime.Now.ToString() + "</datetime><version> " + MailerService.UtilityClasses.UtilityClass.getRunningVersion()?.ToString() + " </version><protocol>SFTP</protocol></codeResult> ");
						}
                        else
						{
							// SecurityElement.Escape replaces <, >, &, quotes and apostrophes, so
							// the error text cannot break the surrounding markup.
							sw.WriteLine("<codeResult><result>Error</result><errorMessage>"+System.Security.SecurityElement.Escape(xreason)+"</errorMessage><datetime>" + DateTime.Now.ToString() + "</datetime><version> " + MailerService.UtilityClasses.UtilityClass.getRunningVersion()?.ToString() + " </version><protocol>SFTP</protocol></codeResult> ");
						}
						
						
						sw.Close();
						sw.Dispose();
					}

				}


			}
			else
			{
				// A parse failure writes an Error document only when -o was captured; otherwise
				// nothing is written.
				if (ResultPath.Length > 0)
				{
					XmlDocument xd = new XmlDocument();
					xd.LoadXml("<codeResult><result>Error</result><exception>" + result.ErrorText + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + MailerService.UtilityClasses.UtilityClass.getRunningVersion()?.ToString() + "</version></codeResult>");

					XmlTextWriter xtw = new XmlTextWriter(ResultPath, null);
					xtw.Formatting = Formatting.Indented;
					xd.Save(xtw);
					xtw.Close();

				}

			}


		}



		/// <summary>
		/// Returns SFTP connection info using the username, port and private key file.
		/// </summary>
		/// <param name="host">Host Name/IP Address of the server.</param>
		/// <param name="username">User name</param>
		/// <param name="port">Port Number</param>
		/// <param name="privateKeyPath">Path to the private key file</param>
		/// <returns>SFTP connection information.</returns>
		public static ConnectionInfo getSftpConnectionUsingPublicKey(string host, string username, int port, string privateKeyPath)
		{
			return new ConnectionInfo(host, port, username, privateKeyObject(username, privateKeyPath));
		}
		/// <summary>
		/// Returns SFTP connection info using the username, password and port.
		/// </summary>
		/// <param name="host">Host Name/IP Address of the server.</param>
		/// <param name="username">User name</param>
		/// <param name="port">Port Number</param>
		/// <param name="password">Password</param>
		/// <returns>SFTP connection information.</returns>
		public static ConnectionInfo getSftpConnectionUsingPassword(string host, string username, int port, string password)
		{
			AuthenticationMethod authenticationMethod = new PasswordAuthenticationMethod(username, password);
			return new ConnectionInfo(host, port, username, new[] { authenticationMethod });
		}

		/// <summary>
		/// Returns the authentication methods using the username and private key file.
		/// </summary>
		/// <param name="username">User name</param>
		/// <param name="privateKeyPath">Path to the private key file</param>
		/// <returns>Private key authentication methods.</returns>
		private static AuthenticationMethod[] privateKeyObject(string username, string privateKeyPath)
		{
			PrivateKeyFile key = new PrivateKeyFile(privateKeyPath);
			// The key file is opened without a passphrase and wrapped in a single key-based
			// authentication method for the given user.
			PrivateKeyAuthenticationMethod privateKeyAuthenticationMethod = new PrivateKeyAuthenticationMethod(username, new PrivateKeyFile[] { key });
			return new AuthenticationMethod[] { privateKeyAuthenticationMethod };
		}
	}
}
