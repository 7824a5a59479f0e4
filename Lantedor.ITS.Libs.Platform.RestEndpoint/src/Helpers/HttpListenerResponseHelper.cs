/*
 * Finishes HttpListener responses. TrySendResponseData writes a string as a UTF-8 body and reports
 * failure by returning false instead of throwing. CompleteResponse sets the status, turns off
 * keep-alive and closes the response, so it belongs after any data has been sent.
 */
using System;
using System.Net;
using System.Text;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers
{
    public static class HttpListenerResponseHelper
    {
        public static void CompleteResponse(
            HttpListenerResponse response, 
            HttpStatusCode statusCode, 
            string statusDescription = "")
        {

            // Blank descriptions are skipped so the default reason phrase for the status code
            // stays in place.
            if (!string.IsNullOrWhiteSpace(statusDescription))
            {
                response.StatusDescription = statusDescription;
            }

            response.StatusCode = (int) statusCode;
            response.KeepAlive = false;   
            response.Close();

        }

        public static bool TrySendResponseData(HttpListenerResponse response, 
            string responseData, 
            string mimeType)
        {

            try
            {

                var bytes = Encoding.UTF8.GetBytes(responseData);

                // The length is the UTF-8 byte count, not the character count: é is one character
                // but two bytes.
                response.ContentLength64 = bytes.Length;
                response.ContentType = string.IsNullOrWhiteSpace(mimeType) ? 
                    "text/plain" : 
                    mimeType;

                using (var outputStream = response.OutputStream)
                {
                    outputStream.Write(bytes,0,bytes.Length);
                }

                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }


    }
}
