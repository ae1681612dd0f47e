/*
 * Builds a notification payload template: a JSON object keyed by platformKey that holds a
 * content-available flag and, for each name in template, a property whose value is the placeholder
 * $(name).
 */
using System.Collections.Generic;
using System.Text;

namespace Garviro.Essentials.Helpers
{
    public static class PayloadGenerator
    {
        const string PAYLOAD_INIT_START = "{\"";
        const string PAYLOAD_INIT_END = "\":{";
        const string PAYLOAD_END = "}}";
        const string ITEM_START = "\"";
        const string ITEM_MIDDLE = "\":\"$(";
        const string ITEM_END = ")\", ";
        const string SILENT_ITEM = "\"content-available\":1, ";


        public static string CreatePayloadTemplate(List<string> template, string platformKey)
        {
            var sb = new StringBuilder();
            sb.Append(PAYLOAD_INIT_START);
            sb.Append(platformKey);
            sb.Append(PAYLOAD_INIT_END);
            sb.Append(SILENT_ITEM);

            foreach (var item in template)
            {
                sb.Append(ITEM_START);
                sb.Append(item);
                sb.Append(ITEM_MIDDLE);
                sb.Append(item);
                sb.Append(ITEM_END);
            }

            // Strips the trailing ", " from the last item, or from the flag when the list is
            // empty; ["title"] with key "data" ends as {"data":{"content-available":1,
            // "title":"$(title)"}}.
            sb.Remove(sb.Length - 2, 2);
            sb.Append(PAYLOAD_END);

            return sb.ToString();
        }
    }
}
