/*
 * Static wrappers that each build a new NodeRequestor for the given service URL and make one node
 * call, keeping no state between calls. The token returned by Node2Authentication is the input
 * that Node2Submit, Node2GetStatus and Node2DownLoad need, so authentication must come first.
 * Node2Submit returns the transaction ID that the status and download calls take to refer to that
 * submission.
 */
using System;
using Node.Core.Document;
using Node.Core2.Requestor;

namespace Node.RCRA
{
    /// <summary>
    /// Summary description for Node2Requestor.
    /// </summary>
    public class Node2Requestor
    {
        public Node2Requestor()
        {
        }

        /// <summary>
        /// Sends a password-method authentication request and returns the security token from the
        /// response. Nothing is caught here, so any exception the requestor throws reaches the
        /// caller; SubmitRCRAData.SubReport treats such an exception as an authentication failure.
        /// </summary>
        public static string Node2Authentication(bool MTOM, string serviceURL, string userName, string password, string domain)
        {
            string token = "";
            NodeRequestor requestor = new NodeRequestor(serviceURL);
            // The MTOM flag is passed through unchanged to every requestor in this class;
            // SubReport passes true for both of its calls.
            requestor.RequireMtom = MTOM;
            Authenticate authenticate = new Authenticate();
            authenticate.userId = userName;
            authenticate.credential = password;
            authenticate.authenticationMethod = "PASSWORD";
            authenticate.domain = domain;
            AuthenticateResponse response = requestor.Authenticate(authenticate);
            //If user is authenticated, then get security token 
            token = response.securityToken;
            return token;
        }

        public static string Node2GetStatus(bool MTOM, string serviceURL, string token, string transid)
        {
            string result = "";
            NodeRequestor requestor = new NodeRequestor(serviceURL);
            requestor.RequireMtom = MTOM;

            GetStatus status = new GetStatus();
            // Trim is called on both the token and the transaction ID, so surrounding whitespace
            // is dropped before sending, and a null argument throws NullReferenceException.
            status.securityToken = token.Trim();
            status.transactionId = transid.Trim();
            StatusResponseType resp = requestor.GetStatus(status);

            // The status value comes back as its enum member name in text form, not as a number.
            result = resp.status.ToString();
            return result;
        }

        /// <summary>
        /// Submits one document and returns the transaction ID from the node's response, which the
        /// caller stores in the log and in the RCRA tables.
        /// </summary>
        public static string Node2Submit(bool MTOM, string serviceURL, string token, string dataflow, string flowoperation, NodeDocument doc)
        {
            string transid = "";

            NodeRequestor requestor = new NodeRequestor(serviceURL);
            requestor.RequireMtom = MTOM;

            Submit submit = new Submit();
            submit.securityToken = token;
            submit.dataflow = dataflow;

            submit.flowOperation = flowoperation;

            // A single-element array: each call submits exactly one document.
            NodeDocumentType[] targets = new NodeDocumentType[1];
            NodeDocumentType target = new NodeDocumentType();
            //document
            if (doc.type == "ZIP")
            {
                // Only an exact, case-sensitive match on "ZIP" selects the ZIP format; every other
                // type, including "zip" and null, is sent as XML.
                target.documentFormat = DocumentFormatType.ZIP;
            }
            else
            {
                target.documentFormat = DocumentFormatType.XML;
            }
            target.documentName = doc.name;
            target.documentContent = new AttachmentType();

            target.documentContent.Value = doc.content;
            targets[0] = target;
            submit.documents = targets;
            // The request carries an empty transaction ID, and the ID returned comes from the
            // response rather than from this request.
            submit.transactionId = "";

            StatusResponseType response = requestor.Submit(submit);
            transid = response.transactionId;
            return transid;
        }

        /// <summary>
        /// Builds one descriptor per requested document and returns the documents from the node's
        /// response, not the request array. Both the token and the transaction ID are sent
        /// untrimmed, unlike in Node2GetStatus.
        /// </summary>
        public static NodeDocumentType[] Node2DownLoad(bool MTOM, string serviceURL, string token, string dataflow, string transid, NodeDocument[] docs)
        {
            NodeDocumentType[] noderesults = null;
            
            NodeRequestor requestor = new NodeRequestor(serviceURL);
            requestor.RequireMtom = MTOM;

            //Generate NodeRequest
            Download request = new Download();
            request.dataflow = dataflow;
            request.securityToken = token;
            request.transactionId = transid;

            // A null docs argument sends an empty array rather than null.
            if (docs != null)
            {
                noderesults = new NodeDocumentType[docs.Length];
                int index = 0;

                foreach (NodeDocument doc in docs)
                {
                    NodeDocumentType result = new NodeDocumentType();

                    result.documentName = doc.name;
                    // doc.type must exactly name a DocumentFormatType member, because this
                    // Enum.Parse overload is case-sensitive. For example, "ZIP" parses and gets
                    // application/zip, while "zip" or an empty type throws ArgumentException and
                    // nothing is sent.
                    result.documentFormat = (DocumentFormatType)Enum.Parse(typeof(DocumentFormatType), doc.type);
                    result.documentContent = new AttachmentType();
                    // The content type follows the parsed format. USERDEFINED and any format not
                    // listed here fall back to application/octet-stream.
                    switch (result.documentFormat)
                    {
                        case DocumentFormatType.USERDEFINED: result.documentContent.contentType = "application/octet-stream";
                            break;
                        case DocumentFormatType.TEXT: result.documentContent.contentType = "text/plain";
                            break;
                        case DocumentFormatType.XML: result.documentContent.contentType = "text/xml";
                            break;
                        case DocumentFormatType.ZIP: result.documentContent.contentType = "application/zip";
                            break;
                        default: result.documentContent.contentType = "application/octet-stream";
                            break;
                    }
                    noderesults[index] = result;
                    index++;
                }
            }
            else
            {
                noderesults = new NodeDocumentType[0];
            }

            request.documents = noderesults;

            // The request array is replaced by whatever the requestor returns for the download
            // call.
            noderesults = requestor.Download(request);

            return noderesults;
        }
    }
}
