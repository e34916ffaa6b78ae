/*
 * Empty marker attribute, usable on any target and inherited by derived classes.
 */
using System;
namespace Ozeki;
[Serializable]
[AttributeUsage(AttributeTargets.All, Inherited = true)]
public class OzA_Abstract : Attribute
{
    public OzA_Abstract()
    {
    }
}
