// Stand-in for the node's document type: a named, typed document and its bytes.
namespace Node.Core.Document
{
    /// <summary>
    /// A document handed to or from the node.
    /// </summary>
    public class NodeDocument
    {
        public string name;
        public string type;
        public byte[] content;
    }
}
