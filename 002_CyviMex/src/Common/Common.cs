/*
 * Checks whether a URL answers a request: any exception while creating the request or getting the
 * response counts as absent, and the response is disposed at once.
 */
namespace CyviMex.Common
{
    public class Common
    {
        /// <summary>
        /// URL 存在確認
        /// </summary>
        public static bool isURLExist(string url)
        {
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create(url);
                using (System.Net.WebResponse res = req.GetResponse())
                {
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
            
    }
}
