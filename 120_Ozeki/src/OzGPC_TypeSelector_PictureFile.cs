using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Provides a group of file entity candidates (implementations of OzEntityWithFile)
    /// from which the user can pick a type.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of picture file you wish to create.")]
    public class OzGPC_TypeSelector_PictureFile : OzTypeSelectorWithIcon
    {
        /// <summary>
        /// The order of registration sets the order in which the picture file types are offered.
        /// </summary>
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzPictureFile_Uploaded));
            RegisterChildEntityType(typeof(OzPictureFile_Photographed));
            RegisterChildEntityType(typeof(OzPictureFile_Clipboard));

            // Base types are registered after these three.
            base.RegisterChildTypes();
        }


    }
}
