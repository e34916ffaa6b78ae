/*
 * Shows help for an entity type named in the request's Assembly parameter, as a title with the
 * type's plural display name followed by its OzA_Description text rendered as HTML. Until such a
 * request arrives, the page shows a default label.
 */
namespace Ozeki
{

    public class Page_EntityHelp : OzGPC_Container
    {
        public const string AssemblyName = "Assembly";
        public const string TypeName = "Type";

        public Page_EntityHelp()
        {
            Content = createDefaultHelp();
        }

        private OzGPC createDefaultHelp()
        {
            return new OzGPC_Label("No help is available for this entity");
        }



        public override void IndexB(OzHttpRequestParams r)
        {
            if (!r.RequestParamList.ContainsKey(AssemblyName))
            {
                base.Index(r);
                return;
            }

            var assembly = r.RequestParamList[AssemblyName];

            // Type.GetType needs an assembly-qualified name unless the type lives in the calling
            // assembly or mscorlib, and it returns null when the name does not resolve, which
            // produces the "Type not found" label.
            var type = System.Type.GetType(assembly);
            OzGPC result;
            if (type == null)
            {
                result = new OzGPC_Label("Type not found: " + assembly);
            }
            else
            {
                result = createHelpFromType(type);
            }
            if (result == null)
            {
                base.IndexB(r);
                return;
            }
            // The previous content is disposed before the new help replaces it.
            Content.Dispose();
            Content = result;
            base.IndexB(r);
        }

        private OzGPC createHelpFromType(System.Type t)
        {
            OzGPC_List result = new OzGPC_List()
            {
                CSS =
                    {
                        Box =
                            {
                                Padding = "10px",
                            }
                    }
            };
            result.CSSUpdate();

            OzEntityDescription ed = OzEntityDescription.Create(t);

            // When the type has no OzA_Description attribute, desc is null
            // and the default help is shown instead.
            var desc = ed.Attribute<OzA_Description>();
            if (desc == null)
                return createDefaultHelp();

            result.Add_Title(ed.NiceTypeNamePlural, "100%", "auto");

            result.Add(new OzGPC_Label(desc.Description, OzGPC_Label.ContentMode.HTML));

            return result;

        }
    }
}
