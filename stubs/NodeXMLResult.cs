// Stand-in for the node's configured XML generation. The node builds a client's document from its
// own configured mappings, which can't be had: this fills one fixed RCRA handler submission from
// the values it is handed.
using System.Collections;
using System.Security;
using System.Text;
using System.Xml;
using Node.Lib.Utility;

namespace Node.Core.Util
{
    /// <summary>
    /// XML output for a client code, and its checks and packaging.
    /// </summary>
    public class NodeXMLResult
    {
        private const string template = "<hdr:Document xmlns:hdr=\"http://www.exchangenetwork.net/schema/header/2\" xmlns:RC=\"http://www.exchangenetwork.net/schema/RCRA/5\">"
            + "<hdr:Payload><RC:HazardousWasteHandlerSubmission><RC:FacilitySubmission>"
            + "<RC:SubmissionID>{0}</RC:SubmissionID><RC:Handler><RC:SourceRecordSequenceNumber>{1}</RC:SourceRecordSequenceNumber>"
            + "<RC:CountyCode>{2}</RC:CountyCode></RC:Handler>"
            + "</RC:FacilitySubmission></RC:HazardousWasteHandlerSubmission></hdr:Payload></hdr:Document>";

        public NodeXMLResult(string clientCode)
        {
        }

        /// <summary>
        /// Fills the document from the SubID, SEQUENCE_NO and CountyCode values.
        /// </summary>
        public string getXMLOutput(Hashtable values)
        {
            return string.Format(template, SecurityElement.Escape(string.Concat(values["SubID"])),
                SecurityElement.Escape(string.Concat(values["SEQUENCE_NO"])), SecurityElement.Escape(string.Concat(values["CountyCode"])));
        }

        /// <summary>
        /// True when the text parses as XML.
        /// </summary>
        public static bool isValidXMLContent(string content)
        {
            try
            {
                new XmlDocument().LoadXml(content);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a zip holding the XML, named after the given name or, when it is empty,
        /// Submission.xml.
        /// </summary>
        public static byte[] GetZippedResult(string xml, string name, string transactionId)
        {
            Hashtable files = new Hashtable();
            files.Add(name == "" ? "Submission.xml" : name, Encoding.UTF8.GetBytes(xml));
            return new WinZip().CreateZip(files);
        }
    }
}
