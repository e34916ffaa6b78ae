/*
 * Organises drawing shapes into named layers and switches each layer between visible and hidden.
 * Shapes are appended to a layer's list in the order they are added. Layers are found by name in a
 * dictionary.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class XDSketchLayer
    {
        public List<XDBase> Shapes = new List<XDBase>();
        public XDVisibility Visibility;

        /// <summary>
        /// Returns the same shape it was given, so a caller can add a shape and keep a reference in
        /// one step.
        /// </summary>
        public XDBase AddShape(XDBase shape)
        {
            Shapes.Add(shape);
            return (shape);
        }

    }

    public class XDSketch
    {
        public Dictionary<string, XDSketchLayer> Layers = new Dictionary<string, XDSketchLayer>();

        public XDSketchLayer AddLayer(string name)
        {
            XDSketchLayer layer = new XDSketchLayer();
            // Dictionary.Add throws an ArgumentException if a layer with this name already exists.
            Layers.Add(name, layer);
            return (layer);
        }

        public void HideLayer(string name)
        {
            // Indexing by a name that was never added throws KeyNotFoundException.
            Layers[name].Visibility = XDVisibility.Hidden;
        }
        public void ShowLayer(string name)
        {
            Layers[name].Visibility = XDVisibility.Visible;
        }

    }
}
