/*
 * Sets the Newtonsoft.Json process-wide default settings: indented output, no embedded type names
 * and camelCase property names. Any JsonConvert call without explicit settings uses them.
 */
using Newtonsoft.Json;

namespace SydaTia.Service
{
    public static class Bootstrap
    {
        public static void Initialize()
        {
            InitNewtonJsonDefaultSettings();
        }

        private static void InitNewtonJsonDefaultSettings()
        {
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                TypeNameHandling = TypeNameHandling.None,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
        }
    }
}
