/*
 * A product card with its text, image, link, the app it refers to and a sort position. JSON keys
 * match the property names, and SortOrder is 0 when the key is absent.
 */
using Newtonsoft.Json;

namespace GalriVio.AppInformationLibrary.Core.Models;

public class ProductCardDto
{
    [JsonProperty("Title")]
    public string Title { get; set; }

    [JsonProperty("Description")]
    public string Description { get; set; }

    [JsonProperty("ImageUrl")]
    public string ImageUrl { get; set; }

    [JsonProperty("Url")]
    public string Url { get; set; }

    [JsonProperty("AppIdentifier")]
    public string AppIdentifier { get; set; }

    [JsonProperty("SortOrder")]
    public int SortOrder { get; set; }
}
