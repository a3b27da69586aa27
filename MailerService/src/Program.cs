/*
 * Sends one email described by an XML job file and reports the outcome as a small XML result file.
 * Command-line options give the job path and an optional result path. The job's message, smtp and
 * attachments sections are read into locals, which then configure an SmtpClient and a MailMessage.
 * After a successful send, a Success record is written when a result path exists, and the job file
 * is deleted. An exception becomes an Error record with the escaped message, again deleting the
 * job file, or is rethrown when no result path was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Net.Mail;
using System.Net;
using System.Xml;
using System.IO;
using System.Text;
using MailerService.UtilityClasses;
using Fclp;

namespace MailerService
{
    class Program
    {
        static void Main(string[] args)
        {

            string ConfigPath = "";
            string ResultPath = "";

            // -i/--xmlInputPath is required, so leaving it out makes Parse report errors;
            // -o/--xmlOuputPath is optional, and without it ResultPath stays empty, which later
            // selects rethrowing over writing a result file.
            var parser = new FluentCommandLineParser();
            parser.Setup<string>("i", "xmlInputPath")
                  .Callback(record => ConfigPath = record)
                  .Required();
            parser.Setup<string>("o", "xmlOuputPath")
                  .Callback(record => ResultPath = record);
            var result = parser.Parse(args);
            if (result.HasErrors == false)
            {
                try
                {
                    XDocument xmlDocument = XDocument.Load(ConfigPath);
                    List<string> lstAttachment = new List<string>();
                    // These defaults hold when the smtp section lacks the matching element: port
                    // -1, SSL on and a 1000 ms timeout. The SmtpClient Port setter rejects -1, so
                    // a job without a port ends in the catch block.
                    int iPort = -1;
                    string sHost = "";
                    bool bSSL = true;
                    int iTimeout = 1000;
                    //Password
                    string sPassword = "";
                    //Login
                    string sLogin = "";
                    //Addresser
                    string sFrom = "";
                    //Recipient
                    string sTo = "";
                    string sSubject = "";
                    string sBody = "";
                    string sCC = "";
                    bool bAnswerRequired = false;
                    SmtpClient smtpClient;

                    // Descendants at any depth are matched by bare local name with no XML
                    // namespace. A later match overwrites an earlier one, so with several message
                    // sections the last value wins, and unknown elements are ignored.
                    foreach (XElement section in xmlDocument.Descendants("message"))
                    {
                        foreach (XElement element in section.Descendants())
                        {
                            if (element.Name == "from")
                            {
                                sFrom = element.Value;
                            }
                            if (element.Name == "to")
                            {
                                sTo = element.Value;
                            }
                            if(element.Name=="cc")
                                sCC= element.Value;
                            if (element.Name == "answerRequired")
                            {
                                // Convert.ToBoolean accepts only true or false text in any letter
                                // case, and the same holds for ssl below; values such as 1 or yes
                                // throw FormatException and end in the catch block.
                                bAnswerRequired = Convert.ToBoolean(element.Value);
                            }
                            if (element.Name == "subject")
                            {
                                sSubject = element.Value;
                            }
                            if (element.Name == "body")
                            {
                                sBody = element.Value;
                            }
                        }
                    }
                    foreach (XElement section in xmlDocument.Descendants("smtp"))
                    {
                        foreach (XElement element in section.Descendants())
                        {
                            if (element.Name == "host")
                            {
                                sHost = element.Value;
                            }
                            if (element.Name == "port")
                            {
                                // Non-numeric port or timeout text throws FormatException here,
                                // which reaches the catch block before anything is sent.
                                iPort = Convert.ToInt32(element.Value);
                            }
                            if (element.Name == "login")
                            {
                                sLogin = element.Value;
                            }
                            if (element.Name == "password")
                            {
                                sPassword = element.Value;
                            }
                            if (element.Name == "ssl")
                            {
                                bSSL = Convert.ToBoolean(element.Value);
                            }
                            if (element.Name == "timeout")
                            {
                                iTimeout = Convert.ToInt32(element.Value);
                            }
                        }
                    }
                    foreach (XElement section in xmlDocument.Descendants("attachments"))
                    {
                        foreach (XElement element in section.Descendants())
                        {
                            lstAttachment.Add(element.Value);
                        }
                    }
                    smtpClient = new SmtpClient();
                    smtpClient.Port = iPort;
                    smtpClient.Host = sHost;
                    smtpClient.EnableSsl = bSSL;
                    smtpClient.Timeout = iTimeout;
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtpClient.UseDefaultCredentials = false;
                    // Credentials come only from the job's login and password, and they stay empty
                    // strings when those elements are absent.
                    smtpClient.Credentials = new NetworkCredential(sLogin, sPassword);
                    // This constructor throws on an empty or malformed from or to address, so such
                    // a job fails before any send.
                    MailMessage mail = new MailMessage(sFrom, sTo, sSubject, sBody);
                    // An empty or blank cc element adds no copies; otherwise each ';'-separated
                    // part is trimmed, and an empty part such as the one after a trailing ';' is
                    // skipped.
                    if (sCC.Trim().Length > 0)
                    {
                        List<string> ccs = sCC.Split(';').ToList();                    
                        ccs.ForEach(delegate (string name)
                        {
                            if (name.Trim().Length > 0)
                                mail.CC.Add(name.Trim());
                        });
                    }

                    mail.IsBodyHtml = true;
                    mail.BodyEncoding = System.Text.Encoding.UTF8;
                    mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                    // When a reply is required, OnSuccess replaces the default OnFailure rather
                    // than combining with it. The Disposition-Notification-To header asks the
                    // recipient's client to send a read receipt to the sender address.
                    if (bAnswerRequired)
                    {
                        mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
                        mail.Headers.Add("Disposition-Notification-To", sFrom);
                    }
                    foreach (string sAttachment in lstAttachment)
                    {

                        // Each Attachment opens its file from the path at this point, so a missing
                        // or unreadable file throws before Send and no mail goes out.
                        mail.Attachments.Add(new Attachment(sAttachment));
                    }
                    // Send blocks until the server accepts the message or the timeout in
                    // milliseconds runs out; any failure goes to the catch block.
                    smtpClient.Send(mail);
                    mail.Dispose();
                    smtpClient.Dispose();
                    if (ResultPath.Length > 0)
                    {
                        XmlDocument xd = new XmlDocument();
                        // The timestamp uses the current culture's default date format, and the
                        // version comes from UtilityClass.
                        xd.LoadXml("<mailResult><result>Success</result><exception></exception><datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></mailResult>");
                        // With a null encoding, XmlTextWriter writes UTF-8, and closing it
                        // finishes the file before the job file is removed.
                        XmlTextWriter writer = new XmlTextWriter(ResultPath, null);
                        writer.Formatting = System.Xml.Formatting.Indented;
                        xd.Save(writer);
                        writer.Close();
                    }
                    // The job file is deleted only after the send and the optional result file
                    // both succeed.
                    File.Delete(ConfigPath);
                }
                catch (Exception ex)
                {
                    // With a result path, the error is recorded and the job file deleted, so the
                    // caller sees the failure only through the result file. Without one, the job
                    // file stays and the exception is rethrown with its original stack trace.
                    if (ResultPath.Length > 0)
                    {
                        XmlDocument xd = new XmlDocument();
                        // SecurityElement.Escape turns characters such as < and & in the message
                        // into entities, so LoadXml can still parse the string.
                        xd.LoadXml("<mailResult><result>Error</result><exception>" + System.Security.SecurityElement.Escape(ex.Message) + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></mailResult>");
                        XmlTextWriter writer = new XmlTextWriter(ResultPath, null);
                        writer.Formatting = System.Xml.Formatting.Indented;
                        xd.Save(writer);
                        writer.Close();
                        File.Delete(ConfigPath);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                // Parse errors come from a missing -i option or bad arguments. The error text goes
                // to a result file if an output path was captured; otherwise the program exits
                // with no output.
                if (ResultPath.Length > 0)
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml("<mailResult><result>Error</result><exception>" + System.Security.SecurityElement.Escape(result.ErrorText) + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></mailResult>");
                    XmlTextWriter writer = new XmlTextWriter(ResultPath, null);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    xd.Save(writer);
                    writer.Close();
                }
            }


        }
    }
}
