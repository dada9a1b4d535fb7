/*
 * Holds one store purchase record in public fields, and fetches raw registration text from a URL
 * through Helper.MakeRequest.
 */
namespace ZalriRio
{
    public class BuyRegItem
    {
        public int id;
        public string uuid;
        public string email;
        public int vip_type;
        public long date;
        public string ip;
        public bool seen;

        public static string GetRegistration(string url)
        {
            return Helper.MakeRequest(url);
        }
    }
}
