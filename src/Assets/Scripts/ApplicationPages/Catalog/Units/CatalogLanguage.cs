/*
 * A language entry read from JSON: only "name" and "id" are mapped, onto private fields exposed
 * read-only as Name and Key.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class CatalogLanguage
{
    [JsonProperty(PropertyName = "name")]
    private string _name;
    [JsonProperty(PropertyName = "id")]
    private int _id;

    public string Name { get => _name;}
    public int Key { get => _id;}

    public CatalogLanguage() { }
    public CatalogLanguage(int id, string name)
    {
        _name = name;
        _id = id;
    }
}
