using System.Linq;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    /// <summary>
    /// Reads one entry of an item's itemSpecifics: either {name, value} with value a string or an
    /// array of strings, or a [name, value, ...] array as the list request sends it.
    /// </summary>
    public static class AppliedTraitAdapter
    {
        /// <summary>
        /// Returns null when the entry has no name or no value, so the caller skips it.
        /// </summary>
        public static AppliedTrait FromJson(JToken json)
        {
            string name;
            string[] values;
            if (json is JArray pair)
            {
                name = pair.Count > 0 ? BaseModel.ExtractString(pair[0]) : null;
                values = pair.Skip(1).Select(BaseModel.ExtractString).ToArray();
            }
            else if (json is JObject trait)
            {
                name = BaseModel.ExtractString(trait["name"]);
                var value = trait["value"];
                values = value is JArray array ? array.Select(BaseModel.ExtractString).ToArray()
                    : value == null || value.Type == JTokenType.Null ? new string[0]
                    : new[] { BaseModel.ExtractString(value) };
            }
            else
            {
                return null;
            }

            if (string.IsNullOrEmpty(name) || values.Length == 0)
                return null;
            return new AppliedTrait(name, values);
        }
    }
}
