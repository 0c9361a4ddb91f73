/*
 * Task that gathers unsent RCRA rows, builds one XML document holding a facility submission per
 * row, zips it and submits it to a node, then records the result. Execute names the zip from the
 * task schedule, validates the input parameters, and for each row fetches the next handler
 * sequence number from a web query before generating that row's XML. The first valid XML becomes
 * the main document, and later ones have their FacilitySubmission copied into it. After a
 * successful submit it writes a log row and a detail row, then flags the merged rows as sent.
 * Failures before that point only go to the operation log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using Node.Core.API;
using Node.Core.Biz.Interfaces.Task;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.Biz.Objects;
using Node.Core.Document;
using Node.Core.Util;
using Node.Lib.Data;
using Node.Lib.Utility;

namespace Node.RCRA
{
    /// <summary>
    /// Summary description for SubmitRCRAData.
    /// </summary>
    public class SubmitRCRAData : IProcess
    {
        private readonly string OP_TYPE_INSERTUPDATE = "INSERTUPDATE";
        /// <summary>
        /// Used both as the first part of the zip name and as the name passed to the DB handler and
        /// to NodeXMLResult.
        /// </summary>
        private readonly string clientCode = "RCRAHandler";        //changed it to RCRAHandler(client id) from RCRABLL(client code)
        private readonly string fileType = "ZIP";        
        private readonly string statusError = "Error"; 
        private readonly string RCRAService = "RCRA Service";
        
        private DBAdapter dbAdapter;

        /// <summary>
        /// Filled by initialization from the task schedule and later parsed again by
        /// CreateSubmittedRecord as dates.
        /// </summary>
        private string startDate = string.Empty;
        private string endDate = string.Empty;
        private Logging logger = new Logging();
        /// <summary>
        /// Name and type are set in initialization; content is set only after all rows have been
        /// merged.
        /// </summary>
        private NodeDocument insertDoc = new NodeDocument();
        /// <summary>
        /// Submission IDs whose XML was merged into maindoc; exactly these rows are flagged as sent
        /// after a successful submit.
        /// </summary>
        private List<string> SuccessList = new List<string>();
        private List<string> FailedList = new List<string>();

        /// <summary>
        /// Receives the first valid XML and then accumulates every later FacilitySubmission.
        /// </summary>
        private XmlDocument maindoc = new XmlDocument();

        /// <summary>
        /// Builds the zip name from the schedule's start and end. Only the part before the first
        /// space is kept, with slashes turned into underscores, so a start of "M/D/Y hh:mm" becomes
        /// "M_D_Y" and the name reads RCRAHandler_M_D_Y_M_D_Y_INSERTUPDATE.zip.
        /// </summary>
        private void initialization(ProcParam param)
        {
            dbAdapter = new DBAdapter("node");
            TaskManager taskManager = new TaskManager("task.config");
            OperationLog operationLog = new OperationLog(param.OpLogID);
            Task task = taskManager.GetTask(operationLog.OperationName);
            startDate = task.Schedule.StartDateTime;
            string[] start_dates = startDate.Split(new char[] { ' ' });
            start_dates[0] = start_dates[0].Replace("/", "_");
            endDate = task.Schedule.EndDateTime;
            string[] end_dates = endDate.Split(new char[] { ' ' });
            end_dates[0] = end_dates[0].Replace("/", "_");
            insertDoc.name = clientCode + "_" + start_dates[0] + "_" + end_dates[0] + "_" + OP_TYPE_INSERTUPDATE + "." + fileType.ToLower(); // getting rid of time from the filename and taking only date
            insertDoc.type = fileType;
        }

        /// <summary>
        /// Ensure input parameter has valid structure for proper operation processing
        /// </summary>
        /// <param name="inputParameters"></param>
        private void validateInputParameter(string[] inputParameters, ProcParam param)
        {
            // At least seven entries are needed. Entries 0 to 5 go to SubReport (URL, user,
            // password, domain, dataflow, flow operation), and entry 6 is the sequence query URL.
            if (inputParameters == null || inputParameters.Length < 7)
            {
                logger.UpdateOperationLog(param.OpLogID, statusError, InvalidInputParameterException.errorMessageSubmit, RCRAService, true);
                throw new InvalidInputParameterException();
            }
        }

        public void Execute(string[] inputParameters, ProcParam param)
        {
            // Initialization runs before validation, so the schedule lookup happens even when the
            // parameters turn out to be invalid.
            initialization(param);
            RCRAClassDBHandler RCRADBHandler = new RCRAClassDBHandler(clientCode);
            try
            {
                validateInputParameter(inputParameters, param);
            }
            catch (Exception)
            {
                // Invalid input ends the run quietly; the error has already been written to the
                // operation log.
                return;
            }

            DataTable rcraData = RCRADBHandler.GetRCRADataForSubmit();

            // Stays true until one row yields valid XML. It is checked again after the loop to
            // decide whether anything is zipped and submitted.
            bool isFirst = true;//To Generate Header....Wait tell the First Generate Successful

            XmlNamespaceManager nsMgr = null;
            foreach (DataRow rw in rcraData.Rows)
            {
                string handlerID = string.Concat(rw["HandlerID"]);
                string submissionID = string.Concat(rw["SUBMISSION_ID"]);
                string SequenceNo = "";
                string CountyCode = RCRADBHandler.GetCountyCode(string.Concat(rw["L_CountyName"]));
                try
                {
                    // A failed sequence lookup logs the row and skips it. The row keeps flag '0',
                    // so the next run selects it again.
                    SequenceNo = GetHDDataID(inputParameters[6], handlerID);
                }
                catch (Exception ex)
                {
                    string comMsg = "GetHDMaxSequence failed for HandlerID:" + handlerID + " with SUBMISSION_ID:" + submissionID + ",Error:" + ex.Message;
                    logger.UpdateOperationLog(param.OpLogID, "Submitting", comMsg, "RCRA", false);
                    continue;
                }
                Hashtable hash = new Hashtable();
                hash.Add("SEQUENCE_NO", SequenceNo);
                hash.Add("SubID", submissionID);
                hash.Add("CountyCode", CountyCode);
                NodeXMLResult result = new NodeXMLResult(clientCode);
                //generate xml
                string xmlcontent = result.getXMLOutput(hash);
                // Invalid XML is logged and the row is left out of both the document and
                // SuccessList.
                if (NodeXMLResult.isValidXMLContent(xmlcontent))
                {
                    if (isFirst)
                    {
                        maindoc.LoadXml(xmlcontent);
                        // The namespace manager comes from the first document's prefixed
                        // declarations and is reused for every later document. The XPath below
                        // needs the hdr and RC prefixes to be declared there.
                        nsMgr = GetNamespaceManager(maindoc);
                        isFirst = false;
                        SuccessList.Add(submissionID);
                    }
                    else
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlcontent);
                        
                        // Only the first FacilitySubmission in each later document is taken. If
                        // the path finds nothing, secondroot is null and InnerXml throws outside
                        // any try, which ends Execute.
                        XmlNode secondroot = doc.SelectSingleNode("hdr:Document/hdr:Payload/RC:HazardousWasteHandlerSubmission/RC:FacilitySubmission", nsMgr);
                        // A new element in the RCRA 5 namespace receives the copied children, so
                        // the merged element carries the main document's RC prefix.
                        XmlNode facilitySubmission = maindoc.CreateElement("RC", "FacilitySubmission", "http://www.exchangenetwork.net/schema/RCRA/5");
                        facilitySubmission.InnerXml = secondroot.InnerXml;
                        maindoc.SelectSingleNode("hdr:Document/hdr:Payload/RC:HazardousWasteHandlerSubmission", nsMgr).AppendChild(facilitySubmission);
                        SuccessList.Add(submissionID);
                    }
                }
                else
                {
                    string comMsg = "Generate XML failed for HandlerID:" + handlerID + " with SUBMISSION_ID:" + submissionID;
                    logger.UpdateOperationLog(param.OpLogID, "Submitting", comMsg, "RCRA", false);
                }
            }

            // Nothing is zipped or sent when no row produced valid XML.
            if (!isFirst)
            {
                    try
                    {
                        // Nothing is zipped or sent when no record produced valid XML.
                        insertDoc.content = NodeXMLResult.GetZippedResult(maindoc.InnerXml, "", param.TransactionID);

                        string transactionString = SubReport(inputParameters[0], inputParameters[1], inputParameters[2], inputParameters[3], inputParameters[4], inputParameters[5], insertDoc, param);
                        // An empty string means authentication or submission failed and was
                        // already logged, so nothing is recorded and the rows keep flag '0'.
                        if (transactionString != "")
                        {
                            string comMessage = "Submission Transaction ID: " + transactionString;
                            // Writes the log row, the detail row and the row flags in that order,
                            // then logs "Submitted". The boolean results of the first two calls
                            // are not checked.
                            RCRADBHandler.CreateNewLog(param.OpLogID, transactionString, insertDoc.name, insertDoc.content);
                            RCRADBHandler.CreateSubmittedRecord(insertDoc.name, transactionString, startDate, endDate, maindoc.InnerXml);
                            RCRADBHandler.UpdateEXRCRAData(SuccessList, "1", transactionString);
                            logger.UpdateOperationLog(param.OpLogID, "Submitted", comMessage, "RCRA", false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from zipping, submitting or recording is rethrown as a
                        // server-fault SoapException carrying the full exception text.
                        throw new SoapException(ex.ToString(), SoapException.ServerFaultCode);               
                    }
            }
        }

        /// <summary>
        /// Returns the handler's next source record sequence number. A non-empty url argument
        /// replaces the built-in base, and the handler ID is appended to it. An empty response or a
        /// non-integer value gives an empty string.
        /// </summary>
        private string GetHDDataID(string url, string handlerId)
        {
            string Url = "https://rcrainfo.epa.gov/webservices/rcrainfo/public/query/rcra/GetHDMaxSequence/handlerId/";
            string NextSeId = "";
            string responseFromServer = "";
            if (url != string.Empty)
            {
                Url = url;
            }
            Url = Url + handlerId;
            HttpWebRequest request = WebRequest.Create(Url) as HttpWebRequest;
            GetProxy(request);
            using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
            {
                StreamReader readstream = new StreamReader(resp.GetResponseStream());
                responseFromServer = readstream.ReadToEnd();
                readstream.Close();
            }
            if (!responseFromServer.Trim().Equals(""))
            {
                XElement doc = XElement.Parse(responseFromServer);
                XNamespace rcraNs = "http://www.exchangenetwork.net/schema/RCRA/5";
                // Keeps only Handler elements whose SourceTypeCode is "N" and takes the
                // SourceRecordSequenceNumber of the last one in document order; for example, a
                // last value of 3 returns "4".
                var q = from e in doc.Descendants(rcraNs + "Handler")
                        where e.Element(rcraNs + "SourceTypeCode").Value == "N"    // To get the generators not the brokers.
                        select e.Element(rcraNs + "SourceRecordSequenceNumber");
                // Last throws InvalidOperationException when no handler matches. Execute catches
                // that exception and skips the row.
                XElement curNode = q.Last();
                int id;
                if (int.TryParse(curNode.Value, out id))
                {
                    id++;
                    NextSeId = id.ToString();
                }
            }
            return NextSeId;
        }

        /// <summary>
        /// Sets a credentialed proxy only when the host, user and password are all non-blank;
        /// otherwise the request keeps its default proxy. A null setting throws at Trim.
        /// </summary>
        private void GetProxy(HttpWebRequest request)
        {
            SystemConfiguration configuration = new SystemConfiguration();
            // Set up proxy if exist....
            string proxyServer = configuration.GetProxyHost();
            string proxyUID = configuration.GetProxyUID();
            string proxyPWD = configuration.GetProxyPWD();
            if (!proxyServer.Trim().Equals("") && !proxyUID.Trim().Equals("") && !proxyPWD.Trim().Equals(""))
            {
                WebProxy proxy = new WebProxy(proxyServer);
                proxy.Address = new Uri(proxyServer);
                proxy.BypassProxyOnLocal = true;
                proxy.Credentials = new NetworkCredential(proxyUID, proxyPWD);
                request.Proxy = proxy;
            }
        }

        protected void settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            string errMessage = e.Message;
        }

        /// <summary>
        /// Authenticates and then submits, both with MTOM required. Each failure is logged and
        /// turned into an empty return, so neither step throws to Execute.
        /// </summary>
        private string SubReport(string serviceURL, string userName, string password, string domain, string dataflow, string flowoperation, NodeDocument doc, ProcParam param)
        {
            string transactionString = "";
            string token = "";
            //Get authenticated first
            try
            {
                token = Node2Requestor.Node2Authentication(true, serviceURL, userName, password, domain);
            }
            catch (Exception)
            {
                logger.UpdateOperationLog(param.OpLogID, "Submitting", "Authentication Failed", "RCRA", false);
                return "";
            }
            //Use the security token to perform submit
            try
            {
                transactionString = Node2Requestor.Node2Submit(true, serviceURL, token, dataflow, flowoperation, doc);
            }
            catch (Exception)
            {
                logger.UpdateOperationLog(param.OpLogID, "Submitting", "Submission Failed", "RCRA", false);
                return "";
            }
            return transactionString;
        }

        /// <summary>
        /// The returned manager knows every prefixed namespace declared anywhere in the document,
        /// not only those on the root.
        /// </summary>
        private XmlNamespaceManager GetNamespaceManager(XmlDocument document)
        {
            // Create Namespace Manager.
            XmlNamespaceManager NSManager = new XmlNamespaceManager(document.NameTable);
            XmlNode root = document.DocumentElement;
            if (root != null)
            {
                GetNameSpace(root, NSManager);
            }
            return NSManager;
        }

        /// <summary>
        /// Visits the children before the node's own attributes, recursing through the whole tree.
        /// Only "xmlns:" attributes are added; a default xmlns declaration with no prefix is
        /// ignored.
        /// </summary>
        private void GetNameSpace(XmlNode root, XmlNamespaceManager nsMgr)
        {
            if (root.HasChildNodes)
            {
                foreach (XmlNode child in root.ChildNodes)
                {
                    GetNameSpace(child, nsMgr);
                }
            }
            if (root.Attributes != null)
            {
                foreach (XmlAttribute attr in root.Attributes)
                {
                    if (attr.Name.StartsWith("xmlns:"))
                    {
                        // The text after the colon becomes the prefix; for example, xmlns:RC adds
                        // prefix RC with the attribute's URI.
                        string[] ns = attr.Name.Split(':');
                        nsMgr.AddNamespace(ns[1], attr.Value);
                    }
                }
            }
           
        }
    }
}
