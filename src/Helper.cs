/*
 * Shared network and time helpers. MakeRequest downloads a URL as UTF-8 text with a client
 * disposed after each call. CheckForInternetConnection counts any answer from the configured
 * storeUrl as online, even an HTTP error. UnixTimeStampToDateTime turns epoch seconds into local
 * time.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace ZalriRio
{
    static class Helper
    {
        public static string MakeRequest(string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }

        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Seconds count from midnight UTC at the epoch and are then shifted into the machine's
            // time zone.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
        }

        // El servidor de la tienda responde, aunque sea con un error HTTP
        public static bool CheckForInternetConnection()
        {
            try
            {
                // storeUrl is read again from the exe config on every call, and exceptions other
                // than WebException are not caught here.
                MakeRequest(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["storeUrl"].Value);
                return true;
            }
            catch (WebException ex)
            {
                // A response on the exception means the server answered with an error status; no
                // response means no answer at all, as when the connection is refused.
                return ex.Response != null;
            }
        }
    }
}
