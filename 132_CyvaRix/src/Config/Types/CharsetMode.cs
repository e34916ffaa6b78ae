/*
 * Three modes valued 0 to 2; an unset field reads as BestMatch.
 */
using System.ServiceModel;

namespace CyvaRix.Config.Types
{
    public enum CharsetMode
    {
        BestMatch, Transform, Enforce
    }
}
