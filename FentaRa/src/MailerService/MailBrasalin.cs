/*
 * Sends one e-mail described by an XML file named with -i and, when -o names a path, writes a
 * small XML result there. MailBrasalinProcess parses the arguments, copies message, smtp and
 * attachment settings from the file into locals, builds an SmtpClient and a MailMessage from them,
 * and sends. After a successful send it writes a Success result and deletes the input file. A
 * caught error writes an Error result and deletes the input when -o was given, and is rethrown
 * otherwise. A command-line error skips all mail work and only writes the Error result.
 */
namespace MailerService
{
    using Fclp;
    using MailerService.UtilityClasses;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    public static class MailBrasalin
    {
        public static void MailBrasalinProcess(string[] args)
        {
            string ConfigPath = "";
            string ResultPath = "";
            //Fluent Command Line Parser
            var parser = new FluentCommandLineParser();
            // -i is required, so leaving it out makes result.HasErrors true, and only the final
            // else branch runs instead of any mail work.
            parser.Setup<string>("i", "xmlInputPath").Callback(record => { ConfigPath = record; }).Required();
            parser.Setup<string>("o", "xmlOutputPath").Callback(record => { ResultPath = record; });
            var result = parser.Parse(args);
            if (!result.HasErrors)
            {
                try
                {
                    XDocument confFile = XDocument.Load(ConfigPath);
                    List<string> listofAttachments = new List<string>();
                    //Default hodnoty
                    int port = -1;
                    string host = "";
                    bool ssl = true;
                    int timeout = 1000;
                    string password = "";
                    string login = "";
                    string from = "";
                    string to = "";
                    string subject = "";
                    string body = "";
                    string cc = "";
                    bool isReq = false;

                    // Descendants matches elements at any depth, and every match overwrites its
                    // variable. With two message elements or a repeated tag, the last one in
                    // document order wins, and tags not listed here are ignored.
                    foreach (var message in confFile.Descendants("message"))
                    {
                        foreach (var element in message.Descendants())
                        {
                            if (element.Name == "from")
                                from = element.Value;

                            if (element.Name == "to")
                                to = element.Value;

                            if (element.Name == "cc")
                                cc = element.Value;

                            // Convert.ToBoolean accepts only true or false, in any letter case, so
                            // a value such as 1 throws a FormatException and the send is reported
                            // through the catch block.
                            if (element.Name == "answerRequired")
                                isReq = Convert.ToBoolean(element.Value);

                            if (element.Name == "subject")
                                subject = element.Value;

                            if (element.Name == "body")
                                body = element.Value;
                        }
                    }
                    // The smtp section is read the same way. port and timeout must be whole
                    // numbers and ssl must be true or false, or Convert throws and the catch block
                    // reports it.
                    foreach (var smtp in confFile.Descendants("smtp"))
                    {
                        foreach (var smtpElement in smtp.Descendants())
                        {
                            if (smtpElement.Name == "host")
                                host = smtpElement.Value;

                            if (smtpElement.Name == "port")
                                port = Convert.ToInt32(smtpElement.Value);

                            if (smtpElement.Name == "login")
                                login = smtpElement.Value;

                            if (smtpElement.Name == "password")
                                password = smtpElement.Value;

                            if (smtpElement.Name == "ssl")
                                ssl = Convert.ToBoolean(smtpElement.Value);

                            if (smtpElement.Name == "timeout")
                                timeout = Convert.ToInt32(smtpElement.Value);
                        }
                    }

                    // Each descendant of attachments adds its text as a file path, at any depth
                    // and whatever its name. The files are opened only when they are attached just
                    // before sending.
                    foreach (var attachments in confFile.Descendants("attachments"))
                    {
                        foreach (var attachment in attachments.Descendants())
                        {
                            listofAttachments.Add(attachment.Value);
                        }
                    }

                    SmtpClient sender = new SmtpClient();
                    // Port must be above zero, so when no port element is given the -1 default
                    // makes this setter throw and the run ends in the catch block.
                    sender.Port = port;
                    sender.Host = host;
                    sender.EnableSsl = ssl;
                    sender.Timeout = timeout;
                    sender.DeliveryMethod = SmtpDeliveryMethod.Network;
                    sender.UseDefaultCredentials = false;
                    sender.Credentials = new NetworkCredential(login, password);

                    MailMessage mailToSend = new MailMessage(from, to, subject, body);
                    if (cc.Trim().Length > 0)
                    {
                        List<string> emails = cc.Split(';').ToList();

                        foreach (string email in emails)
                        {
                            if (email.Trim().Length > 0)
                                mailToSend.CC.Add(email.Trim());
                        }
                    }


                    mailToSend.IsBodyHtml = true;
                    mailToSend.BodyEncoding = Encoding.UTF8;
                    mailToSend.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                    // With answerRequired true, delivery notification switches to success, and the
                    // Disposition-Notification-To header asks for a read receipt sent to the from
                    // address.
                    if (isReq)
                    {
                        mailToSend.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
                        mailToSend.Headers.Add("Disposition-Notification-To", from);
                    }

                    foreach (var attachment in listofAttachments)
                    {
                        mailToSend.Attachments.Add(new Attachment(attachment));
                    }

                    sender.Send(mailToSend);
                    mailToSend.Dispose();

                    // The result file is written only after Send has returned, so a Success entry
                    // means the server accepted the message.
                    if (ResultPath.Length > 0)
                    {
                        XmlDocument logout = new XmlDocument();
                        logout.LoadXml("<mailResult><result>Success</result><exception></exception><datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></mailResult>");
                        XmlTextWriter writer = new XmlTextWriter(ResultPath, null);
                        writer.Formatting = Formatting.Indented;
                        logout.Save(writer);
                        writer.Close();
                    }
                    System.IO.File.Delete(ConfigPath);


                }
                catch (Exception ex)
                {
                    if (ResultPath.Length > 0)
                    {
                        XmlDocument logout = new XmlDocument();
                        // SecurityElement.Escape replaces characters such as < and & in the
                        // message, so the concatenated string still loads as XML.
                        logout.LoadXml("<mailResult><result>Error</result><exception>" + SecurityElement.Escape(ex.Message) + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></mailResult>");
                        XmlTextWriter writer = new XmlTextWriter(ResultPath, null);
                        writer.Formatting = Formatting.Indented;
                        logout.Save(writer);
                        writer.Close();
                        System.IO.File.Delete(ConfigPath);
                        return;
                    }
                    // Without -o there is nowhere to report the error, so it is rethrown and the
                    // input file stays on disk.
                    throw;
                }
            }
            else
            {
                if (ResultPath.Length > 0)
                {
                    XmlDocument logout = new XmlDocument();
                    logout.LoadXml("<mailResult><result>Error</result><exception>" + result.ErrorText + "</exception> <datetime>" + DateTime.Now.ToString() + "</datetime><version>" + UtilityClass.getRunningVersion() + "</version></mailResult>");
                    XmlTextWriter writer = new XmlTextWriter(ResultPath, null);
                    writer.Formatting = Formatting.Indented;
                    logout.Save(writer);
                    writer.Close();
                }
            }
        }
    }
}
