using System.Collections.Generic;
using System.Reflection;
using SydaTia.Models.Request;

namespace SydaTia.ServiceLogic
{
    internal static class CloudRequest
    {
        /// <summary>
        /// The signed-in account's login name, time stamp and token, with the call's own fields.
        /// </summary>
        public static Dictionary<string, object> Signed(object fields)
        {
            var request = new Dictionary<string, object>();
            foreach (object part in new object[] { new BaseTokenDataModel(App.UserName, App.Password), fields })
            {
                foreach (PropertyInfo property in part.GetType().GetProperties())
                {
                    request[property.Name] = property.GetValue(part);
                }
            }
            return request;
        }
    }
}
