/*
 * Wraps a key press for an AJAX update as a char, with or without the originating request.
 */
namespace Ozeki;

public class OzAjaxUpdateArgs_Key: OzAjaxUpdateArgs
{
    public char KeyChar { get; private set; }
    public OzAjaxUpdateArgs_Key(OzHttpRequestParams request, int charcode): base(request)
    {
        // The int-to-char cast keeps only the low 16 bits in the default unchecked context, so
        // code 65601 becomes 'A' (65).
        KeyChar = (char)charcode;
    }    
    public OzAjaxUpdateArgs_Key(int charcode)
    {
        KeyChar = (char)charcode;
    }
    public OzAjaxUpdateArgs_Key(char character) 
    {
        KeyChar = character;
    }
}    
