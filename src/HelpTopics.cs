/*
 * Builds a help link from a fixed host and page: only the name "MainPanel1" adds a topic query
 * carrying Mainpanel1's value, and any other name yields the bare page.
 */
namespace GarroTro
{
    class HelpTopics
    {
        string host = "https://www.vendor.example";
        string page = "helptopics.html";
        public HelpTopics()
        {
        }

        public string Mainpanel1 = "001";
        public string MainPanel2 = "002";
        public string MainPanel3 = "003";
        public string Filters = "004";

        public string GetWebLink(string topicName)
        {
            if (topicName == "MainPanel1")
            {
                return host + "/" + page + "?topic=" + Mainpanel1;
            }
            return  host + "/" + page;
        }
    }
}
