/*
 * Sets process-wide Json.NET defaults so any JsonConvert call made without its own settings writes
 * indented camelCase JSON with no embedded type names.
 */
using SydaTia.Models;
using Newtonsoft.Json;

namespace SydaTia.Service
{
    public static class Bootstrap
    {
        public static void Initialize()
        {
            // A factory is assigned, so each default serialization gets fresh settings; it should
            // run before any serialization.
            JsonConvert.DefaultSettings = () =>
            {
                return new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.None,
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };
            };
        }
    }
}
