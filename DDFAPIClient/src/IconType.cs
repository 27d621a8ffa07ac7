using Newtonsoft.Json;

namespace DDFAPIClient.jsonModels
{
    /// <summary>
    /// One entry of a DDF's icon list; the icon itself sits under "icon".
    /// </summary>
    public class IconType
    {
        [JsonProperty("icon")]
        public Icon Icon { get; set; }

        public IconType(Icon icon)
        {
            Icon = icon;
        }

        public IconType()
        {

        }
    }
}
