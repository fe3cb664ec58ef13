/*
 * Sends one pageview hit to the Google Analytics collect endpoint without waiting for the result.
 * Any exception thrown while the request is built or started is swallowed.
 */
using System;
using System.Net;

namespace CyviMex.Common
{
    class WebAnalytics
    {
        const string TRACKINGID = "UA-XXXXXXXX-X";

        public static void Send(string pagename, string cid)
        {
            try {
                postGoogleAnalytics(TRACKINGID, pagename, cid);
            } catch (Exception) {
                //計測失敗でも無視
            }
        }

        private static void postGoogleAnalytics(string trackingId, string pagename, string cid)
        {
            Update update = new Update();
            // When no client id is given, the machine's physical address string is used in its
            // place.
            if (string.IsNullOrEmpty(cid)) cid = PCInfomation.GetPhysicalAddressString();
            // The page path is "/" (sent as %2F) followed by pagename; neither pagename nor the
            // other values are URL-encoded here.
            string postString = ""
                + "v=1"
                + "&tid=" + trackingId
                + "&cid=" + cid
                + "&t=pageview"
                + "&an=CyviMex"
                + "&av=" + update.GetVersion()
                + "&dp=%2F" + pagename
                ;

            using (var client = new WebClient())
            {
                client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                // UploadStringAsync only starts the upload, so failures during the upload itself
                // don't reach Send's catch.
                client.UploadStringAsync(new Uri("https://www.google-analytics.com/collect"), postString);
            }
        }
    }
}
