using System;
using System.Collections;
using System.IO;
using System.Xml;
using Node.Core.Biz.Objects;
using Node.Lib.Utility;

namespace Node.RCRA
{
    /// <summary>
    /// Summary description for RCRAClsFileHandler.
    /// </summary>
    public class RCRAClsFileHandler
    {
        /// <summary>
        /// Write the downloaded report to local disk
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="rptContent"></param>
        public bool SaveReport(string filePath, byte[] rptContent)
        {
            // An existing file is removed first so the new report always replaces it; a failed
            // delete propagates instead of returning false.
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            // Any failure to open or write the file is reported as false rather than thrown.
            FileStream fs = null;
            try
            {
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                fs.Write(rptContent, 0, rptContent.Length);
                fs.Close();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Closes the stream when the write failed; a close that failed in the try has
                // already released the handle, so this one has nothing left to flush.
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Throws if the path is invalid or the file is locked; a missing file is not an error.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }


        /// <summary>
        /// Send email with attachments
        /// </summary>
        /// <param name="toList">ArrayList</param>
        /// <param name="report">ArrayList</param>
        public void SendEmail(ArrayList toList, ArrayList report)
        {
            //Retrieve all system configurations
            SystemConfiguration configuration = new SystemConfiguration();
            Email mailer = new Email();
            mailer.Host = configuration.GetEmailServerHost();
            mailer.Port = configuration.GetEmailServerPort();
            mailer.UserName = configuration.GetEmailServerUserID();
            mailer.Password = configuration.GetEmailServerPassword();
            mailer.Subject = "RCRA Report";
            mailer.ToList = toList;
            string sender = configuration.GetEmailServerFrom();
            // Falls back to a fixed sender address when the configuration gives none.
            mailer.Sender = !String.IsNullOrEmpty(sender) ? sender : "rcra.reports@agency.example";

            mailer.Body = "RCRA Report" + "\r\n\r\n" + " Generated on " + DateTime.Now.ToString();
            mailer.Body = mailer.Body + "\r\n\r\n" + " Feeback.zip is Attached.";
            // Every path in report is attached as given; the body text names Feeback.zip
            // regardless of what is attached.
            mailer.Attachments = report;
            mailer.Send();
        }

        /// <summary>
        /// Read the report and get XMLDocument
        /// </summary>
        /// <param name="reportPath">string</param>
        /// <returns></returns>
        public XmlDocument GetXMLReport(string reportPath)
        {
            string result = string.Empty;
            if (File.Exists(reportPath))
            {
                XmlDocument doc = new XmlDocument();
                // No resolver, so external entities and DTD references in the report are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(reportPath);
                return doc;
            }
            else
            {
                // Null tells the caller the report file does not exist; load errors still throw.
                return null;
            }
        }
    } //end of class
}
