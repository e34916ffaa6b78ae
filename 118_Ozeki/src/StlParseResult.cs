using System;

namespace Ozeki
{


    /// <summary>
    /// <para>Contains the XDObject which belongs to a parsing completed STL file.</para> 
    /// <para>
    /// &lt;code&gt; 
    /// using System;<br />
    /// using Ozeki;<br />
	/// 
    /// public class Main<br />
    /// {<br />
    ///     StlParser parser = new StlParser();<br />
    /// <br />
    ///     public Main()<br />
    ///     {
    ///         parser.FileParsed += parser_FileParsed;
    ///     }<br />
    /// <br />
    ///     void parser_FileParsed(object sender, StlParseCompletedArgs e) <br />
    ///     {        
    /// <br />
    ///         XDObject obj = e.ResultObject;<br />
    /// <br />
    ///         meshes.MeshLines(obj, XDRelation.Name.Absolute, Color.FromArgb(0,0,0));<br />
    ///     }<br />
    /// }<br />
	/// &lt;/code&gt;<br />
    /// </para>
    /// </summary>
    public class StlParseCompletedArgs : EventArgs
    {
        /// <summary>
        /// The generated XDObject model.
        /// </summary>
        public XDObject ResultObject { get; private set; }

        /// <summary>
        /// The constructor of StlParseCompletedArgs class. The constructor initializes the ResultObject property.
        /// </summary>
        /// <param name="resultObject">The resulting XDObject model. </param>        
        public StlParseCompletedArgs(XDObject resultObject)
        {
            // Null from StlParser when neither the text nor the binary read could parse the file.
            ResultObject = resultObject;
        }
    }
}
