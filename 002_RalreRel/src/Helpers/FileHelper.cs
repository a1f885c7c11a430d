/*
 * Downloads the whole body of a URI as text through WebRequest and reports the outcome as an
 * HttpStatusCode instead of throwing. OK means the body was read into the out parameter. An HTTP
 * error returns the server's own status, and any other failure returns PreconditionFailed with the
 * content left empty.
 */
using System;
using System.IO;
using System.Net;

namespace RalreRel.Helpers
{
    public static class FileHelper
    {
        public static HttpStatusCode GetFileContent(Uri uri, out string outFileContent)
        {
            HttpStatusCode returnCode = HttpStatusCode.PreconditionFailed;
            outFileContent = string.Empty;

            try
            {
                using (WebResponse response = System.Net.WebRequest.Create(uri).GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            // OK is set before ReadToEnd, but if the read throws, a catch below
                            // overwrites it, so OK only comes back with the content filled in.
                            returnCode = HttpStatusCode.OK;
                            outFileContent = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException webException)
            {
                Console.WriteLine("Error in GetFileContent web request {0}, web exception message is {1}", uri.ToString(), webException.Message);
                // Protocol errors such as 404 carry an HttpWebResponse whose status is returned;
                // connection failures have no response and fall to PreconditionFailed.
                HttpWebResponse httpResponse = webException.Response as HttpWebResponse;
                if(httpResponse != null)
                {
                    returnCode = httpResponse.StatusCode;
                }
                else
                {
                    returnCode = HttpStatusCode.PreconditionFailed;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while retrieving file content for {0} : {1}", uri.ToString(), e.Message);
                returnCode = HttpStatusCode.PreconditionFailed;
            }


            return returnCode;
        }
    }
}
