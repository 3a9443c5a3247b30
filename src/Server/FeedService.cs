/*
 * Reads a remote RSS feed and turns its first entries into FeedItem objects. GetFeeds does the
 * loading and mapping and returns a JSON list through WCF, while GetJsonpFeeds reuses it and adds
 * a JSONP wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Xml.Linq;
using System.Web.Script.Serialization;
using System.Web;

namespace Server
{
    #region Feed Service
    [DataContract]
    public class FeedItem
    {
        [DataMember]
        public string Title
        {
            get;
            set;
        }

        [DataMember]
        public DateTime Published
        {
            get;
            set;
        }

        [DataMember]
        public string Url
        {
            get;
            set;
        }

        [DataMember]
        public int NumComments
        {
            get;
            set;
        }
    }

    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class FeedService : IFeedService
    {
        public List<FeedItem> GetFeeds()
        {
            XNamespace slashNamespace = "http://purl.org/rss/1.0/modules/slash/";

            XDocument xDoc = XDocument.Load("http://blog.example/feed/");

            // The Select is deferred, so only items reached by Take(20) are parsed. A missing
            // title, pubDate, link or comments element throws on .Value, and a bad date or count
            // fails the whole call.
            var items = xDoc.Descendants("item").
            Select(item => new
            {
                Title = item.Element("title").Value,
                Published = DateTime.Parse(item.Element("pubDate").Value),
                Url = item.Element("link").Value,
                NumComments = int.Parse(item.Element(slashNamespace + "comments").Value)
            });           

            List<FeedItem> list = new List<FeedItem>();

            // Keeps document order, so a 35-item feed yields its first 20 and a 5-item feed yields
            // all 5.
            foreach (var item in items.Take(20)){
                list.Add(new FeedItem {
                    Title = item.Title,
                    Published = item.Published,
                    Url = item.Url,
                    NumComments = item.NumComments
                });
            }      

            return list;         
        }

        public void GetJsonpFeeds()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            // Writes straight to the ASP.NET response, which needs HttpContext.Current from
            // compatibility mode, and the callback name is fixed rather than read from the
            // request.
            HttpContext.Current.Response.ContentType = "application/json";
            
            HttpContext.Current.Response.Output.Write("jsonpcallback(" + serializer.Serialize(this.GetFeeds()) + ")");
        }
    }
    #endregion
}
