/*
 * Checks the status of RCRA submissions that the node log still lists as incomplete, using the EPA
 * node web service. For each log row it authenticates, asks for the transaction status and, on
 * RECEIVED, FAILED or COMPLETED, downloads the result documents. It zips them in memory and pulls
 * out the text of the staging status report. It writes the status, report and zip back to the log
 * row, updates the RCRA data flag for FAILED and COMPLETED, and emails the zip to the receivers of
 * a named operation. Failed remote calls are logged as warnings instead of thrown, so the other
 * rows are still processed.
 */
using System;
using System.Linq;  
using System.Data;
using Node.Core.Biz.Interfaces.Task;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.Biz.Objects;
using System.IO;
using Node.Core;
using Node.Core2.Requestor;
using Node.Lib.Utility;
using Node.RCRA;
using System.Collections;
using System.Net.Mail;
using System.Collections.ObjectModel;


namespace Node.RCRA
{
    public class GetRCRAReport : IProcess
    {
        /// <summary>
        /// Identifies this task to RCRAClassDBHandler when Execute creates it.
        /// </summary>
        private readonly string clientCode = "RCRAHandler";

        private Node.Core.API.Logging logger = new Node.Core.API.Logging();
        #region Status

        private const string status_pending = "PENDING";
        /// <summary>
        /// Status values are compared after ToUpper, so the service's casing does not matter;
        /// RECEIVED, FAILED and COMPLETED lead to the download and log update.
        /// </summary>
        private const string status_received = "RECEIVED";
        private const string status_failed = "FAILED";
        private const string status_completed = "COMPLETED";

        #endregion
        /// <summary>
        /// Validate the input parameters fro configuration file.
        /// Ixmin: EPA-WS-URL;
        ///        Operation Name;
        ///        EPA-WS-Username;
        ///        EPA-WS-Password;
        ///        EPA-WS-Credential-Identifier;
        ///        Download WS-Destination-Path
        /// </summary>
        /// <param name="inputParameters">Configure file element "<IxMin>".</param>
        private void validateInputParameter(string[] inputParameters,ProcParam param)//throw InvalidInputParameter exception
        {
            // Execute reads indexes 0 through 5, so at least six entries are required; a null or
            // shorter array is logged as an error before the exception is thrown.
            if (inputParameters == null || inputParameters.Length < 6)
            {
                logger.UpdateOperationLog(param.OpLogID, "Error", InvalidInputParameterException.errorMessageDownload, "RCRA Service", true);
                throw new InvalidInputParameterException();
            }
        }

        /// <summary>
        /// Expects the URL at index 0, the operation name at 1, the three authentication values at
        /// 2 to 4, and the download argument at 5.
        /// </summary>
        public void Execute(string[] inputParameters, ProcParam param)
        {
            string authentication = string.Empty;

            try
            {
                //Validate the input parameters fro configuration file
                validateInputParameter(inputParameters, param);
            }
            catch (Exception ex)
            {
                // The error is already in the operation log, so the task simply ends without
                // reading any log rows.
                return;
            }
            RCRAClassDBHandler rcraHandler = new RCRAClassDBHandler(clientCode);
            // Each returned row must carry EPA_TRANSITION_ID and SYS_NODE_LOG_ID, which are read
            // below.
            DataTable pendingTransitionIdSet = rcraHandler.GetIncompleteLog();
            if (pendingTransitionIdSet != null && pendingTransitionIdSet.Rows.Count > 0)
            {
                foreach (DataRow r in pendingTransitionIdSet.Rows)
                {
                    // A new token is requested for every row; resetting it first means a failed
                    // authentication leaves it empty instead of reusing the previous row's token.
                    authentication = string.Empty;
                    try
                    {
                        authentication = Node2Requestor.Node2Authentication(true, inputParameters[0], inputParameters[2], inputParameters[3], inputParameters[4]);
                    }
                    catch (Exception ex)
                    {
                        logger.UpdateOperationLog(param.OpLogID, "Warning", "EPA Trans ID:" + r["EPA_TRANSITION_ID"] + ", Authenticate failed", "RCRA Service", false);
                    }
                    // A DBNull transaction id gives "" from ToString, so rows without an id are
                    // skipped here along with rows whose authentication failed.
                    if (authentication != string.Empty && r["EPA_TRANSITION_ID"] != null && r["EPA_TRANSITION_ID"].ToString() != "")
                    {
                        string transitionid = r["EPA_TRANSITION_ID"].ToString();
                        string status = "";
                        try
                        {
                            status = Node2Requestor.Node2GetStatus(true, inputParameters[0], authentication, transitionid);
                        }
                        catch (Exception ex)
                        {
                            logger.UpdateOperationLog(param.OpLogID, "Warning", "EPA Trans ID:" + transitionid + ", GetStatus failed", "RCRA Service", false);
                        }
                        string reportResult = "";

                        // An empty status means GetStatus threw or returned nothing; the row is
                        // left untouched for this run.
                        if (status == "")
                        {
                            logger.UpdateOperationLog(param.OpLogID, "Warning", "EPA Trans ID:" + transitionid + " No status information available.", "RCRA Service", false);
                        }
                        else if (status.ToUpper() == status_failed || status.ToUpper() == status_completed 
						|| status.ToUpper() == status_received
						)
                        {
                            NodeDocumentType[] docs = null;
                            try
                            {
                                // When the download throws, docs stays null and the empty-document
                                // warning is logged, but the log row is still updated with the
                                // status below.
                                docs = Node2Requestor.Node2DownLoad(true, inputParameters[0], authentication, inputParameters[5], transitionid, null);
                            }
                            catch (Exception ex)
                            {
                                logger.UpdateOperationLog(param.OpLogID, "Warning", "EPA Trans ID:" + transitionid + ", download failed", "RCRA Service", false);
                            }

                            //Create attachment file in memory
                            RCRAClsFileHandler fileHandler = new RCRAClsFileHandler();
                            byte[] data = null;
                            string feedbackFileName = "Feedback.zip";
                            if (docs != null && docs.Length > 0)
                            {
                                // Maps each document name to its bytes for the zip; two documents
                                // with the same name would make Hashtable.Add throw.
                                Hashtable fileContent = new Hashtable();
                                WinZip zipper = new WinZip();
                                foreach (NodeDocumentType doc in docs)
                                {
                                    fileContent.Add(doc.documentName, doc.documentContent.Value);
                                    // When several documents match this name, the report text from
                                    // the last one wins.
                                    if (doc.documentName.Contains("RCRAStagingStatusReport"))
                                    {
                                        MemoryStream reportStream = new MemoryStream(doc.documentContent.Value);
                                        reportStream.Position = 0;
                                        StreamReader reader = new StreamReader(reportStream);
                                        reportResult = reader.ReadToEnd();
                                    }
                                }
                                // The whole zip is kept in memory as a byte array; it is stored in
                                // the log and attached to the email.
                                data = zipper.CreateZip(fileContent);
                            }
                            else
                            {
                                logger.UpdateOperationLog(param.OpLogID, "Warning", "EPA Trans ID:" + transitionid + " Downloaded document is empty. Status:" + status, "RCRA Service", false);
                            }
                            // Runs for every RECEIVED, FAILED or COMPLETED row, even when nothing
                            // was downloaded, in which case the report is "" and the data is null.
                            rcraHandler.UpdateLog(r["SYS_NODE_LOG_ID"].ToString(), status, reportResult, data);
                            // FAILED sets the RCRA data flag to "0" and COMPLETED sets it to "2";
                            // RECEIVED leaves the flag unchanged.
                            if (status.ToUpper() == status_failed)
                            { rcraHandler.UpdateEXRCRADataStatus("0", transitionid); }
                            else if (status.ToUpper() == status_completed)
                            { rcraHandler.UpdateEXRCRADataStatus("2", transitionid); }
                            /////////////////////////////////////////////////////////////
                            //Send operation log with attachment on email
                            /////////////////////////////////////////////////////////////
                            if (!string.IsNullOrEmpty(inputParameters[1]))
                            {
                                // Receivers come from the operation named by inputParameters[1],
                                // not from the downloaded content.
                                Operation op = new Operation(inputParameters[1]);
                                //Send option log with attachment.
                                ReadOnlyCollection<string> receivers = op.EmailReceivers;
                                if (receivers != null && receivers.Count > 0)
                                {
                                    ArrayList attachments = new ArrayList();
                                    // Without a zip the email is still sent, with no attachment.
                                    if (data != null)
                                    {
                                        MemoryStream attachmentStream = new MemoryStream(data);
                                        Attachment attachment = new Attachment(attachmentStream, feedbackFileName);
                                        attachments.Add(attachment);
                                    }
                                    fileHandler.SendEmail(new ArrayList(receivers), attachments);
                                }
                                else { logger.UpdateOperationLog(param.OpLogID, "Warning", "Fail to send status report email. No email receiver has been set up for this task.", "RCRA Service", false); }
                            }
                            else
                            {
                                logger.UpdateOperationLog(param.OpLogID, "Warning", "Fail to send status report email. Please specify operation name as inputparameter[1].", "RCRA Service", false);
                            }
                        }
                        else 
                        {
                            // Any other status, for example PENDING, only writes a StatusUpdate
                            // entry such as "Trans ID:123 Status: PENDING" and changes nothing
                            // else.
                            logger.UpdateOperationLog(param.OpLogID, "StatusUpdate", "Trans ID:" + transitionid + " Status: " + status, "RCRA Service", false);  
                        }
                    }
                }
            }
        }
    }
}
