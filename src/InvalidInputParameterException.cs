/*
 * Exception thrown when a task's input parameter array is too short. Its two static messages list,
 * by array position, the parameters that the submit and the download operations read from that
 * array, so the operation log can record which input was expected.
 */
using System;

namespace Node.RCRA
{
    /// <summary>
    /// Summary description for InvalidInputParameterException.
    /// </summary>
    public class InvalidInputParameterException : Exception
    {
        public static readonly string errorMessageSubmit = "Illegal Input Parameters: [0] Node URL to Submit To, [1] User Name, [2] Password, [3] Domain, [4] DataFlow,[5]Flow Operation [6]RCRAKeyURL";
        public static readonly string errorMessageDownload = "Illegal Input Parameters: [0] Node URL to Submit To, [1] Operation Name, [2] User Name, [3] Password, [4] Domain, [5] DataFlow";

        public InvalidInputParameterException():base(){
        }
        public InvalidInputParameterException(string message):base(message){
        }
    }
}
