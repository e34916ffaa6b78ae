/*
 * A single suggestion: display text plus an optional image path. ToString packs both as
 * "Value:ImagePath;", so "Cat" with "cat.png" gives "Cat:cat.png;".
 */
namespace Ozeki
{
    public class OzGPC_SearchSuggestion_Item
    {
        public string Value { get; set; }
        public string ImagePath { get; set; }
        public OzGPC_SearchSuggestion_Item(string value, string imagepath = "")
        {
            Value = value;
            ImagePath = imagepath;
        }
        public override string ToString()
        {
            return Value + ":" + ImagePath + ";";
        }
    }
}
