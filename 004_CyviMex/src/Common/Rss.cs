using System.ServiceModel.Syndication;
using System.Xml;

namespace CyviMex.Common
{
    static class Rss
    {
        /// <summary>
        /// RSS/Atom フィードを読み込む
        /// </summary>
        public static SyndicationFeed Get(string url)
        {
            using (XmlReader reader = XmlReader.Create(url))
            {
                return SyndicationFeed.Load(reader);
            }
        }
    }
}
