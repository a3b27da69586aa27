/*
 * Static helpers for the gateway exchange: an HTTP POST that returns the reply body as text, GZip
 * compression and decompression, CMS enveloping and decryption, and detached CMS signing of byte
 * arrays. Also supplies the assembly version used in result files. The ref parameters are only
 * read, never reassigned, and each transform returns a new array.
 */
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System;
using System.Reflection;

namespace FentaRa.CSSZBrasalin.UtilityClasses
{
	public static class UtilityClass
	{


		public static Version getRunningVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version;
		}

		public static string Base64Encode(string plainText)
		{
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
			return System.Convert.ToBase64String(plainTextBytes);
		}
		public static string GetReponse(string requestString, string uri)
		{
			WebRequest request = WebRequest.Create(uri);
			request.Method = "POST";
			// The string is sent as raw UTF-8 bytes under the form content type, and ContentLength
			// is set from the byte count before the body is written.
			byte[] byteArray = Encoding.UTF8.GetBytes(requestString);
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = byteArray.Length;
			Stream dataStream = request.GetRequestStream();
			dataStream.Write(byteArray, 0, byteArray.Length);
			dataStream.Close();
			// GetResponse throws WebException for error status codes, so only successful reply
			// bodies reach the reader below.
			WebResponse response = request.GetResponse();
			// The cast assumes an HTTP or HTTPS uri; the status line is only printed to the
			// console.
			Console.WriteLine("Response:" + ((HttpWebResponse)response).StatusDescription);
			string ResposeString = "";
			using (dataStream = response.GetResponseStream())
			{
				StreamReader reader = new StreamReader(dataStream);
				ResposeString = reader.ReadToEnd();
			}
			response.Close();
			return ResposeString;
		}


		/// <summary>
		/// Compresses the supplied content using GZipStream.
		/// </summary>
		/// <param name="content">A byte array of content.</param>
		/// <returns>Returns compressed content in byte array.</returns>
		public static byte[] Compress(ref byte[] content)
		{
			using (MemoryStream outputStream = new MemoryStream())
			{
				using (GZipStream gZipStream = new GZipStream(outputStream, CompressionMode.Compress))
				{
					gZipStream.Write(content, 0, content.Length);
					// Closing the GZip stream writes the GZip trailer; ToArray still works on the
					// closed MemoryStream and returns the complete output.
					gZipStream.Close();
				}
				return outputStream.ToArray();
			}

		}
		public static byte[] Encrypt(ref byte[] content, ref X509Certificate2 recipient)
		{
			ContentInfo contentInfo = new ContentInfo(content);
			EnvelopedCms envelopedCms = new EnvelopedCms(contentInfo);

			CmsRecipientCollection cmsRecipients = new CmsRecipientCollection();
			cmsRecipients.Add(new CmsRecipient(recipient));

			// One recipient is used, so only the holder of that certificate's private key can open
			// the envelope.
			envelopedCms.Encrypt(cmsRecipients);
			return envelopedCms.Encode();
		}

		public static byte[] Sign(ref byte[] content, ref X509Certificate2 signer)
		{
			ContentInfo contentInfo = new ContentInfo(content);
			// Passing true makes the signature detached: the encoded result has no content, and a
			// verifier needs the original bytes.
			SignedCms signedCms = new SignedCms(contentInfo, true);
			CmsSigner cmsSigner = new CmsSigner(signer);
			// WholeChain embeds the signer's chain certificates in the signature so the receiver
			// can build the chain.
			cmsSigner.IncludeOption = X509IncludeOption.WholeChain;
			signedCms.ComputeSignature(cmsSigner);
			return signedCms.Encode();
		}

		public static byte[] Decompress(ref byte[] data)
		{
			// Empty input returns an empty array without creating a GZip stream.
			if (data.Length < 1)
				return new byte[0];

			Console.WriteLine("Decompressing");
			using (var outputStream = new MemoryStream(data))
			{
				using (var decompressionStream = new GZipStream(outputStream, CompressionMode.Decompress))
				{

					using (var returnStream = new MemoryStream())
					{
						var bufferSize = 2048;
						var buffer = new byte[bufferSize];
						// Reads in 2048-byte chunks until Read returns 0; if nothing was
						// decompressed, the method falls through to return an empty array.
						var available = decompressionStream.Read(buffer, 0, bufferSize);
						while (available > 0)
						{
							returnStream.Write(buffer, 0, available);
							available = decompressionStream.Read(buffer, 0, bufferSize);
						}
						if (returnStream.Length > 0)
						{
							return returnStream.ToArray();
						}
					}
				}
			}


			return new byte[0];
		}

		public static byte[] Decrypt(ref byte[] data, ref X509Certificate2 recipient)
		{
			if (data.Length < 1)
				return new byte[0];

			Console.WriteLine("Decrypting");
			EnvelopedCms envelopedCms = new EnvelopedCms();
			// Adding the recipient to the envelope's certificates before Decode gives decryption
			// access to that certificate.
			envelopedCms.Certificates.Add(recipient);
			envelopedCms.Decode(data);

			try
			{
				// The recipient's certificate, with its private key, is handed to Decrypt as its
				// extra store.
				envelopedCms.Decrypt(new X509Certificate2Collection(recipient));
			}
			catch (Exception ex)
			{
				// The full exception is printed to the console before being rethrown to the
				// caller.
				Console.WriteLine(string.Format("Exception while decrypting: {0}", ex.ToString()));
				throw ex;
			}

			return envelopedCms.ContentInfo.Content;
		}


		public static byte[] Decode64(string b64data)
		{

			Console.WriteLine("Decoding");
			// Throws FormatException when the text is not valid Base64.
			return System.Convert.FromBase64String(b64data);
		}
	}
}
