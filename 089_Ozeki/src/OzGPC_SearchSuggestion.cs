/*
 * Server side of a type-ahead search box. It holds a fixed list of suggestion items, loads its
 * client script and answers two client actions, each sent with a "value" parameter. On "suggest"
 * it collects up to MaxSuggestion items whose Value contains the typed text, ignoring case, joins
 * their "value:image;" strings into Value and tells the browser to run updateList with that string
 * and the component ID. On "click" it collects every match with no limit and raises OnSearch with
 * the joined string. When nothing matches, neither action changes Value or responds.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_SearchSuggestion_Model), "SearchSuggestion")]
    public class OzGPC_SearchSuggestion :OzGPC
    {
        public OzGPC_SearchSuggestion_Model Model => base.Model as OzGPC_SearchSuggestion_Model;

        public event System.EventHandler<SearchEventArgs> OnSearch;
        public string Value { get; set; }
        /// <summary>
        /// Set to 5 by the constructor. The limit is tested for equality after each add, so with 0
        /// or a negative value the loop never stops early and every match is sent.
        /// </summary>
        public int MaxSuggestion { get; set; }
        /// <summary>
        /// Holds the caller's list object itself, so later changes to that list show up in later
        /// searches.
        /// </summary>
        List<OzGPC_SearchSuggestion_Item> SuggestionsList { get; set; }    
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>() { new OzHtmlHead_Script("SearchSuggestion/SearchSuggestion.js") };
        }
        public OzGPC_SearchSuggestion(List<OzGPC_SearchSuggestion_Item> suggestions)
        {
            Value = string.Empty;
            SuggestionsList = suggestions;
            MaxSuggestion = 5;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // Requests with no "ca" key, or with an action name other than these two, are ignored.
            if (request.RequestParamList.ContainsKey("ca"))
            {
                switch (request.RequestParamList["ca"])
                {
                    case "suggest":
                        string value = request.RequestParamList["value"].ToLower();
                        var list = new List<OzGPC_SearchSuggestion_Item>();
                        var click_string = new StringBuilder();
                        // Example: items Apple, Grape and Pineapple, typed "AP", MaxSuggestion 2.
                        // Apple and Grape match, the loop stops at two, and Value becomes
                        // "Apple:;Grape:;".
                        foreach (var suggestion in SuggestionsList)
                        {
                            if (suggestion.Value.ToLower().Contains(value))
                            {
                                list.Add(suggestion);
                                click_string.Append(suggestion);

                                if (list.Count == MaxSuggestion)
                                {
                                    break;
                                }
                            }
                            
                            
                        }
                        if (list.Count > 0)
                        {
                            Value = click_string.ToString();
                            // Value is JavaScript-encoded so that quotes in suggestion text cannot
                            // end the string literal in the generated call.
                            request.Response.ExecuteInCurrentResponse("updateList('" + JavaScriptEncoder.Default.Encode(Value) + "', '"+ID+ "');");
                        }
                        break;
                    case "click":
                        string value1 = request.RequestParamList["value"].ToLower();
                        var list1 = new List<OzGPC_SearchSuggestion_Item>();
                        var click_string1 = new StringBuilder();
                        foreach (var suggestion in SuggestionsList)
                        {
                            if (suggestion.Value.ToLower().Contains(value1))
                            {
                                list1.Add(suggestion);
                                click_string1.Append(suggestion);
                            }
                        }
                        if (list1.Count > 0)
                        {
                            Value = click_string1.ToString();
                            // The Values carried by SearchEventArgs is the same joined string now
                            // stored in Value.
                            OnSearch.Raise(this, new SearchEventArgs(request, Value));
                        }
                        break;
                }
                    
                
                
            }
        }

    }
}
