/*
 * Defines the "any PBX extension" connection, a wildcard whose Condition matches every connection
 * that implements IOzPbxExtensionWithNumber and is not an OzC_Any. On load or creation it fixes
 * its name and domain and builds that condition. CreateAnyPbxExtension hands out the copy already
 * held by the connection manager under the fixed ID. Failing that, it creates, registers and
 * protects a new one.
 */
using System.Runtime.Serialization;
using Ozeki.OzAttribute;

using System.Linq.Expressions;

namespace Ozeki.PBX
{

    [OzA_NiceTypeName("Any PBX extension")]
    [OzA_Icon("ozpbx-extension-type-icon.svg")]
    [OzA_Description("This connection is used to select any PBX extension.")]
    [OzA_FormHeader(DescriptionLabel = "Any PBX extension", DescriptionTitle = "Please provide the settings you wish to apply to this connection.")]
    [DataContract(Name = "OzC_AnyPbxExtension", Namespace = "Ozeki.PBX")]
    public class OzC_AnyPbxExtension : OzC_AnyFiltered, IOzLogSource
    {
        public const string ID_ANY_PBX_EXTENSION = "Any_Pbx_Extension";

        public OzC_AnyPbxExtension()
        {
        }

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Visible;
        }

        public override string CreateName(Type t)
        {
            return ID_ANY_PBX_EXTENSION;
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);

            Name = ID_ANY_PBX_EXTENSION;
            Domain = "localhost";

            // The condition is built as an expression tree rather than a delegate, so the filter
            // stays inspectable as a lambda: x is IOzPbxExtensionWithNumber && !(x is OzC_Any).
            ParameterExpression x = Expression.Parameter(typeof(OzC), "x");

            // Excluding OzC_Any types keeps wildcard connections out of the set this one selects,
            // even when they also carry a number.
            this.Condition = Expression.Lambda<Func<OzC, bool>>(
                Expression.AndAlso(
                    Expression.TypeIs(x, typeof(IOzPbxExtensionWithNumber)),
                    Expression.Not(Expression.TypeIs(x, typeof(OzC_Any)))
                ), x);
        }

        protected override bool IsLogToFile()
        {
            return false;
        }

        public static OzC_AnyPbxExtension CreateAnyPbxExtension()
        {
            // Looking up the fixed ID first makes repeated calls share one instance. The `as` cast
            // gives null if that key holds a connection of another type.
            if (OzConnectionManager.Instance.ContainsKey(OzC_AnyPbxExtension.ID_ANY_PBX_EXTENSION))
            {
                return OzConnectionManager.Instance[OzC_AnyPbxExtension.ID_ANY_PBX_EXTENSION] as OzC_AnyPbxExtension;
            }
            else
            {
                OzC_AnyPbxExtension any = new OzC_AnyPbxExtension();

                // The new instance is both added and marked protected only when its ID is not yet
                // registered. It is returned either way.
                if (!OzConnectionManager.Instance.ContainsKey(any.ID))
                {
                    OzConnectionManager.Instance.Add(any);
                    OzConnectionManager.Instance.AddProtectedItem(any);
                }

                return any;
            }
        }
    }
}
