/*
 * Declares two GET endpoints: "feed" returns the item list serialized to JSON by WCF, while
 * "jsonpFeed" returns void and relies on the implementation writing the response body itself.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;

namespace Server
{
    #region Feed Service
    [ServiceContract]
    public interface IFeedService
    {
        [OperationContract]
        [WebGet(UriTemplate = "feed", ResponseFormat = WebMessageFormat.Json)]
        List<FeedItem> GetFeeds();

        [OperationContract]
        [WebGet(UriTemplate = "jsonpFeed")]
        void GetJsonpFeeds();
    }
    #endregion
}
