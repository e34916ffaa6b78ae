namespace Ozeki
{
    /// <summary>Border style</summary>
    public enum OzBorderStyle
    {
        /// <summary>Sets no border</summary>
        [OzA_NiceTypeName("none")]
        None,

        /// <summary>Sets a hidden border</summary>
        [OzA_NiceTypeName("hidden")]
        Hidden,

        /// <summary>Sets a dotted border</summary>
        [OzA_NiceTypeName("dotted")]
        Dotted,

        /// <summary>Sets a dashed border</summary>
        [OzA_NiceTypeName("dashed")]
        Dashed,

        /// <summary>Sets a solid border</summary>
        [OzA_NiceTypeName("solid")]
        Solid,

        /// <summary>Sets a double border</summary>
        [OzA_NiceTypeName("double")]
        Double,

        /// <summary>Sets a 3D grooved border. The effect depends on the border-color value</summary>
        [OzA_NiceTypeName("groove")]
        Groove,

        /// <summary>Sets a 3D ridged border. The effect depends on the border-color value</summary>
        [OzA_NiceTypeName("ridge")]
        Ridge,

        /// <summary>Sets a 3D inset border. The effect depends on the border-color value</summary>
        [OzA_NiceTypeName("inset")]
        Inset,

        /// <summary>Sets a 3D outset border. The effect depends on the border-color value</summary>
        [OzA_NiceTypeName("outset")]
        Outset,

        /// <summary>Initial.</summary>
        [OzA_NiceTypeName("initial")]
        Initial,

        /// <summary>Inherit.</summary>
        [OzA_NiceTypeName("inherit")]
        Inherit
    }
}
