// Stand-in for the exchange node client and its message types. The exchange node can't be had:
// the node URL names a local folder that stands for it, with a folder per transaction holding its
// documents and a status file that a user edits (to Completed or Failed) as the node would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Node.Core2.Requestor
{
    public enum DocumentFormatType
    {
        XML,
        ZIP,
        TEXT,
        USERDEFINED
    }

    public enum TransactionStatusCode
    {
        Received,
        Pending,
        Failed,
        Completed
    }

    public class AttachmentType
    {
        public string contentType;
        public byte[] Value;
    }

    public class NodeDocumentType
    {
        public string documentName;
        public DocumentFormatType documentFormat;
        public AttachmentType documentContent;
    }

    public class Authenticate
    {
        public string userId;
        public string credential;
        public string authenticationMethod;
        public string domain;
    }

    public class AuthenticateResponse
    {
        public string securityToken;
    }

    public class Submit
    {
        public string securityToken;
        public string transactionId;
        public string dataflow;
        public string flowOperation;
        public NodeDocumentType[] documents;
    }

    public class GetStatus
    {
        public string securityToken;
        public string transactionId;
    }

    public class Download
    {
        public string securityToken;
        public string dataflow;
        public string transactionId;
        public NodeDocumentType[] documents;
    }

    public class StatusResponseType
    {
        public string transactionId;
        public TransactionStatusCode status;
    }

    /// <summary>
    /// Signs in, submits, gets status and downloads against the node folder.
    /// </summary>
    public class NodeRequestor
    {
        private const string statusFile = "status";
        private static readonly HashSet<string> tokens = new HashSet<string>();
        private string folder;

        public NodeRequestor(string serviceURL)
        {
            folder = serviceURL;
        }

        /// <summary>
        /// This stub never reads the property, so setting it changes nothing; the real client uses
        /// it to choose MTOM encoding for the documents it sends.
        /// </summary>
        public bool RequireMtom { get; set; }

        /// <summary>
        /// Issues a fresh token for a non-empty user and password; throws when the node folder
        /// does not exist or the sign-in is refused.
        /// </summary>
        public AuthenticateResponse Authenticate(Authenticate request)
        {
            if (!Directory.Exists(folder))
            {
                throw new IOException("Node not reachable: " + folder);
            }
            if (string.IsNullOrEmpty(request.userId) || string.IsNullOrEmpty(request.credential))
            {
                throw new UnauthorizedAccessException("Authentication refused");
            }
            AuthenticateResponse response = new AuthenticateResponse();
            response.securityToken = Guid.NewGuid().ToString();
            lock (tokens)
            {
                tokens.Add(response.securityToken);
            }
            return response;
        }

        /// <summary>
        /// Opens a transaction, saves its documents in its folder and marks it Received.
        /// </summary>
        public StatusResponseType Submit(Submit request)
        {
            CheckToken(request.securityToken);
            StatusResponseType response = new StatusResponseType();
            response.transactionId = Guid.NewGuid().ToString();
            response.status = TransactionStatusCode.Received;
            // The request's dataflow and flowOperation are never read here, so any flow name is
            // accepted; a real node checks the dataflow named and refuses one it does not host.
            string transactionFolder = Directory.CreateDirectory(Path.Combine(folder, response.transactionId)).FullName;
            foreach (NodeDocumentType document in request.documents)
            {
                File.WriteAllBytes(Path.Combine(transactionFolder, document.documentName), document.documentContent.Value);
            }
            File.WriteAllText(Path.Combine(transactionFolder, statusFile), response.status.ToString());
            return response;
        }

        public StatusResponseType GetStatus(GetStatus request)
        {
            StatusResponseType response = new StatusResponseType();
            response.transactionId = request.transactionId;
            string status = File.ReadAllText(Path.Combine(TransactionFolder(request.securityToken, request.transactionId), statusFile));
            response.status = (TransactionStatusCode)Enum.Parse(typeof(TransactionStatusCode), status.Trim(), true);
            return response;
        }

        /// <summary>
        /// Returns every document in the transaction's folder.
        /// </summary>
        public NodeDocumentType[] Download(Download request)
        {
            string transactionFolder = TransactionFolder(request.securityToken, request.transactionId);
            return Directory.GetFiles(transactionFolder).Where(f => Path.GetFileName(f) != statusFile).Select(f =>
            {
                NodeDocumentType document = new NodeDocumentType();
                document.documentName = Path.GetFileName(f);
                if (!Enum.TryParse(Path.GetExtension(f).TrimStart('.'), true, out document.documentFormat))
                {
                    document.documentFormat = DocumentFormatType.USERDEFINED;
                }
                document.documentContent = new AttachmentType();
                document.documentContent.Value = File.ReadAllBytes(f);
                return document;
            }).ToArray();
        }

        private void CheckToken(string token)
        {
            lock (tokens)
            {
                if (!tokens.Contains(token))
                {
                    throw new UnauthorizedAccessException("Unknown security token");
                }
            }
        }

        private string TransactionFolder(string token, string transactionId)
        {
            CheckToken(token);
            string transactionFolder = Path.Combine(folder, transactionId);
            if (transactionId == "" || !Directory.Exists(transactionFolder))
            {
                throw new ArgumentException("Unknown transaction: " + transactionId);
            }
            return transactionFolder;
        }
    }
}
