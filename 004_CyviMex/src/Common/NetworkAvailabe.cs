using System;
using System.Net;
using System.Net.NetworkInformation;

namespace CyviMex.Common
{
    /// <summary>
    /// インターネット接続の確認
    /// </summary>
    static class NetworkAvailabe
    {
        public static bool IsInternetConnectedByPing(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    return ping.Send(host, 3000).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsInternetConnected(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                // The server answered, even if with an error status.
                return e.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
