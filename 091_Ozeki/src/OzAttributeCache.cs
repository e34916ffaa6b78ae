/*
 * Holds one form, validator and list attribute together, each starting null until set.
 */
using System;

namespace Ozeki;


[Serializable]
public class OzAttributeCache
{
    public OzA_Form Form { get; set; }
    public OzA_Validator Validator { get; set; }
    public OzA_List List { get; set; }

    public OzAttributeCache()
    {
        Form = null;
        Validator = null;
        List = null;
    }
}
