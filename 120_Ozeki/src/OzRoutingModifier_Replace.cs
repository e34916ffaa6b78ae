/*
 * Adds no members. It inherits the base behaviour, so ShouldApply is false and Process accepts the
 * message unchanged.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_Icon("OzPCI_MessageReplace.svg")]
[OzA_NiceTypeName("Replace", ShortName = "Replace")]
[DataContract(Name = "OzRoutingModifier_Replace", Namespace = "Ozeki")]
public class OzRoutingModifier_Replace : OzRoutingModifier
{
}
