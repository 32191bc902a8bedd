// Stand-in for the armament catalog API: languages, the catalog tree, categories, armaments, holdings (manufacturers)
// and contents, answered from data/catalog.json in the asked language ({status, data, message}); contents are the
// placeholder files in data/.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public class CatalogServer : CloudServer
    {
        public CatalogServer(string dataFolder, int port) : base(dataFolder, port, "catalog.json") { }

        JObject Row(string table, int id) => Table(table).Cast<JObject>().FirstOrDefault(o => (int)o["id"] == id);
        JObject Content(int id) => Row("contents", id) is JObject c ? Without(c, "id") : null;

        /// <summary>A row in one language: the fields given per language ({"1": …, "2": …}) take that language's text.</summary>
        static JObject InLanguage(JObject row, string language)
        {
            var copy = (JObject)row.DeepClone();
            foreach (JProperty field in copy.Properties().ToList())
                if (field.Value is JObject texts && texts.Properties().All(p => int.TryParse(p.Name, out _)))
                    field.Value = texts[language] ?? texts.Properties().First().Value;
            return copy;
        }

        static JObject Without(JObject row, params string[] keys)
        {
            var copy = (JObject)row.DeepClone();
            foreach (string key in keys) copy.Remove(key);
            return copy;
        }

        IEnumerable<JObject> Categories => Table("categories").Cast<JObject>();
        IEnumerable<JObject> Products => Table("products").Cast<JObject>();

        JObject Tree(JObject category) => new JObject
        {
            ["id"] = category["id"],
            ["categories"] = new JArray(Categories.Where(c => (int)c["parent_category_id"] == (int)category["id"]).Select(Tree)),
            ["products"] = new JArray(Products.Where(p => (int)p["parent_category_id"] == (int)category["id"]).Select(p => new JObject { ["id"] = p["id"], ["tag"] = p["tag"] }))
        };

        protected override object Answer(string endpoint, NameValueCollection query, Dictionary<string, string> form)
        {
            if (query["secret"] != (string)_data["secret"]) return Fail("Wrong secret");
            string language = query["lang"] ?? "1";
            int id = Id(query);
            switch (endpoint)
            {
                case "languages":
                    return Ok(Table("languages"));
                case "getcatalog":
                    return Ok(new JObject { ["version"] = 1, ["creation_date"] = 0, ["catalog"] = new JArray(Categories.Where(c => (int)c["parent_category_id"] == 0).Select(Tree)) });
                case "getcategory":
                    // 0, the root categories' parent, is the catalog's root: the category that holds them
                    JObject category = id == 0 ? new JObject { ["id"] = 0, ["parent_category_id"] = 0 } : Row("categories", id);
                    if (category == null) return Fail("Category not found");
                    var answer = InLanguage(Without(category, "icon"), language);
                    answer["icon_content"] = category["icon"] is JToken icon ? new JArray(Content((int)icon)) : new JArray();
                    answer["child_categories"] = new JArray(Categories.Where(c => (int)c["parent_category_id"] == id).Select(c => c["id"]));
                    answer["child_armaments"] = new JArray(Products.Where(p => (int)p["parent_category_id"] == id).Select(p => p["id"]));
                    return Ok(answer);
                case "getarmament":
                    return Row("products", id) is JObject product ? Ok(InLanguage(product, language)) : Fail("Armament not found");
                case "getholdings":
                    return Ok(Table("holdings").Cast<JObject>().Select(h => new JObject
                    {
                        ["id"] = h["id"],
                        ["content"] = new JArray(h["logo"] is JToken logo ? new[] { Content((int)logo) } : new JObject[0]),
                        ["products"] = new JArray(Products.Where(p => (int)p["holding_id"] == (int)h["id"]).Select(p => new JObject { ["id"] = p["id"] }))
                    }));
                case "getholding":
                    if (Row("holdings", id) is not JObject holding) return Fail("Holding not found");
                    var found = InLanguage(Without(holding, "logo"), language);
                    found["logo_content"] = holding["logo"] is JToken l ? new JArray(Content((int)l)) : new JArray();
                    return Ok(found);
                case "getcontent":
                    return Content(id) is JObject content ? Ok(content) : Fail("Content not found");
                default:
                    return Fail($"Unknown method {endpoint}");
            }
        }
    }
}
