/*
 * Configuration host whose generated form uses the PartialForm display style.
 */
namespace Ozeki
{
    public class OzGPC_PartialFormConfig : OzGPC_Config
    {
        public OzGPC_PartialFormConfig():base(new OzGForm_Style() { DisplayStyle = OzFormStyle.PartialForm })
        {
            
        }
    }
}
