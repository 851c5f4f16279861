/*
 * Turns an error response into a message for the user: the body is parsed as JSON, the object
 * under the error key is unpacked, and each item of every list in it becomes a bulleted line under
 * a localized heading; otherwise the generic localized error text is returned.
 */
using System.Collections.Generic;
using MiniJSON;

namespace TalreRia
{
    public static class ErrorHandlingUtil
    {
        public static string ParseResponseErrors(NetMsg.Response errorResponse, string errorKey = "error")
        {
            var errorsDic = Json.Deserialize(errorResponse.rawRequest.text) as Dictionary<string, object>;
            if (errorsDic != null && errorsDic.ContainsKey(errorKey))
            {
                object dicObj;
                bool success = errorsDic.TryGetValue(errorKey, out dicObj);

                // If the value under the key is not a JSON object, this cast yields null and the
                // generic text below is used.
                var errors = dicObj as Dictionary<string, object>;

                if (success && errors != null)
                {
                    return ParseResponseErrors(errors);
                }
            }

            return LanguageManager.Get("ErrorText");
        }

        public static string ParseResponseErrors(Dictionary<string, object> errors)
        {
            string errorMessage = LanguageManager.Get("ErrorListVerify") + "\n";

            foreach (var kpv in errors)
            {
                // Values that aren't enumerable, such as numbers, are skipped; a value of
                // ["taken", "too short"] adds two lines.
                var list = kpv.Value as System.Collections.IEnumerable;
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        errorMessage += string.Format(" - {0} \n", item.ToString());
                    }
                }
            }

            return errorMessage;
        }
    }
}
