/*
 * Fetches a player's active store offers from a commerce endpoint and hands the parsed reply to
 * callbacks. GetActiveOffers builds a GET WWW request whose URL carries the player's dbid,
 * language and optional time override, then runs HandleRequest as a coroutine on the response
 * handler object. HandleRequest waits for the download, then reports failure as an ErrorCode or
 * parses the JSON body into the nested response classes. Every request reuses the headers built
 * once in the constructor, copied and extended with the current access token's Authorization
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using ZentaLor;
using TalreRia;
using UnityEngine;
using UnityEngine.Networking;

namespace ZentaLor.Payments
{
    public class CommerceService : PlatformService
    {
        private readonly string _commerceEndpoint;
        private readonly Dictionary<string, string> _defaultHeaders;
        public CommerceService(string serverURL, long customerId, string projectId)
        {
            // serverURL is concatenated directly, so it must end in "/": a base ending in "/"
            // gives ".../object/commerce".
            _commerceEndpoint = string.Format("{0}object/commerce", serverURL);
            
            //Creating default headers that are used for all service calls
            _defaultHeaders = GenerateDefaultHeaders(customerId, projectId);
        }

        public void GetActiveOffers(Account player, Action<GetOffersResponse> successAction, Action<ErrorCode> errorAction = null)
        {
            // Unity's WWW starts downloading as soon as it is constructed; the coroutine only
            // waits for it.
            var request = ActiveOffersRequest(player);
            GetResponseHandler().StartCoroutine(HandleRequest(request, successAction, errorAction));
        }

        private WWW ActiveOffersRequest(Account player)
        {
            var timeParams = new NameValueCollection()
            {
                {"lang", player.lang}
            };
      
            // When set, the time override is added as a "time" query parameter beside "lang".
            if(TalreRia.Payments.PaymentService.TimeOverride != null)
                timeParams["time"] = TalreRia.Payments.PaymentService.TimeOverride;

            // For dbid 42 this yields "{endpoint}/42/offers?" followed by the parameters as
            // formatted by ToQueryString.
            var url = string.Format("{0}/{1}/offers?{2}", _commerceEndpoint, player.dbid, timeParams.ToQueryString());
            // Null post data makes WWW send a GET.
            return new WWW(url, null, GenerateHeadersWithAuthorization());
        }

        private IEnumerator HandleRequest(WWW request, Action<GetOffersResponse> successAction, Action<ErrorCode> errorAction)
        {
            // Suspends until the download finishes, successfully or not.
            yield return request;
            
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("There was an error making the request: " + request.error);
                // Every transport failure is reported with code 0; the detail only reaches the
                // log.
                var errorCode = new ErrorCode(0);
                
                // With no error callback the failure is only logged.
                if (errorAction != null)
                {
                    errorAction(errorCode);
                }
            }
            else if (successAction != null)
            {
                // The body is parsed only when a success callback exists; JsonUtility fills public
                // fields whose names match the JSON keys, leaving absent keys at defaults.
                var result = JsonUtility.FromJson<GetOffersResponse>(request.text);
                successAction(result);
            }
        }

        #region Header Generation
        private Dictionary<string, string> GenerateDefaultHeaders(long customerId, string projectId)
        {
            // Built once per service; callers copy it rather than modify it.
            return new Dictionary<string, string>
            {
                {"Content-Type", "application/x-www-form-urlencoded"},
                {"X-KS-CLIENTID", customerId.ToString()},
                {"X-KS-PROJECTID", projectId },
                {"X-KS-PROJECTVER", "1"}
            };
        }

        private Dictionary<string, string> GenerateHeadersWithAuthorization()
        {
            // Copies the defaults so the Authorization entry, taken fresh from the current token
            // on each call, never accumulates in the shared dictionary, where a second Add would
            // throw.
            var headers = new Dictionary<string, string>(_defaultHeaders);
            headers.Add("Authorization", AccessToken.TokenInstance.Token.GenerateRawAuthorizationHeader());
    
            return headers;
        }
        #endregion
        
        #region Response Classes
        [Serializable]
        public class GetOffersResponse
        {
            public List<PlayerStoreView> stores;
        }

        [Serializable]
        public class PlayerStoreView
        {
            public string symbol;
            public List<PlayerListingView> listings;
        }

        [Serializable]
        public class PlayerListingView
        {
            public string symbol;
            public ClientData clientData;
            public PlayerOfferView offer;
            /// <summary>
            /// Kept as long to match the server's remaining-time field in seconds.
            /// </summary>
            public long secondsRemain;
            public bool active;
        }

        [Serializable]
        public class PlayerOfferView
        {
            public string symbol;
            public List<string> titles;
            public List<string> descriptions;
            public List<OfferImages> images;
            public List<Obtain> obtain;
            public Price price;
        }

        [Serializable]
        public class Price
        {
            public string type;
            public string symbol;
            public int amount;
        }

        [Serializable]
        public class ClientData
        {
            public string render_component;
            public string value;
        }

        [Serializable]
        public class OfferImages
        {
           public ImageRef small;
           public ImageRef medium;
           public ImageRef large;
        }

        [Serializable]
        public class ImageRef
        {
            public string file;
            public string atlas_info;
        }

        [Serializable]
        public class Obtain
        {
            public string ent;
            public string spec;
            public int count;
        }
        #endregion
    }
}
