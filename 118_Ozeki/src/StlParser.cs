using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// This class converts a binary or text format STL file into an XDObject. A binary STL file contains triangle meshes, usually created by 3D printing software. 
    /// </summary>
    public class StlParser
    {
        #region EVENTS

        public event EventHandler<StlParseCompletedArgs> FileParsed;

        private void CallOnParsed(XDObject obj)
        {
            FileParsed.Raise(this, new StlParseCompletedArgs(obj));
        }

        #endregion

        #region FIELDS
        private static readonly OzLogSource LogSource = OzLogSource.Create("StlParser");
        #endregion




        #region METHODS

        /// <summary>
        /// This method parses an STL file into an XDObject, triangle by triangle. It first tries to read the file as text format STL, and if that fails, as binary format STL.
        /// </summary>
        /// <param name="fullFilePath">The full path of the file to parse.</param>
        /// <returns>The XDObject created from the STL file.</returns>
        private XDObject ParseAsync(string fullFilePath)
        {
            XDObject stlObj = null;

            if (!TextRead(fullFilePath, out stlObj))
            {
                if (!BinaryRead(fullFilePath, out stlObj))
                {
                    stlObj = null;
                }
            }


            return stlObj;
        }

        /// <summary>
        /// Each task parses the path it was started with. The result comes through FileParsed
        /// on a worker thread.
        /// </summary>
        public void TryParseAsync(string fullFilePath)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() => CallOnParsed(ParseAsync(fullFilePath)));

        }

        /// <summary>
        /// Runs synchronously on the calling thread.
        /// </summary>
        public XDObject TryParse(string filePath)
        {
            return ParseAsync(filePath);
        }

        /// <summary>
        /// Binary layout: an 80-byte header, a 32-bit face count, then 50 bytes per face: the
        /// normal and three vertices as 12 floats, plus a 2-byte attribute.
        /// </summary>
        private static bool BinaryRead(string fullFilePath, out XDObject xdObject)
        {
            xdObject = new XDObject();
            BinaryReader binaryReader = null;
            // Faces and points of the read file
            List<XDTriangleFace> stlFaces = new List<XDTriangleFace>();
            // Duplicate vertices are merged by PointComparer, so the point list is shorter than
            // three times the face count.
            SortedSet<XDPoint> points = new SortedSet<XDPoint>(new PointComparer());

            // Checking whether a file path was given
            if (fullFilePath == string.Empty)
            {
                return false;
            }

            // Reads the file. The method reads every face
            try
            {
                FileInfo fi = new FileInfo(fullFilePath);
                binaryReader = new BinaryReader(fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read), System.Text.Encoding.ASCII);
                // 80 long header
                binaryReader.BaseStream.Seek(80, SeekOrigin.Begin);

                // Reads the number of faces
                UInt32 numFacets = binaryReader.ReadUInt32();

                // A face count that is larger than the data ends in EndOfStreamException, an
                // IOException, so the method returns false.
                for (int i = 0; i < numFacets; i++)
                {
                    // reads the 3 floats of the normal
                    float normalX = binaryReader.ReadSingle();
                    float normalY = binaryReader.ReadSingle();
                    float normalZ = binaryReader.ReadSingle();
                    XDPoint normal = new XDPoint(normalX, normalY, normalZ);

                    // reads the 3 triplets of values that make a face
                    XDPoint[] vertecies = new XDPoint[3];

                    for (int b = 0; b < 3; b++)
                    {
                        float V1X = binaryReader.ReadSingle();
                        float V1Y = binaryReader.ReadSingle();
                        float V1Z = binaryReader.ReadSingle();

                        XDPoint vec = new XDPoint(V1X, V1Y, V1Z);
                        vertecies[b] = vec;
                        points.Add(vec);
                    }

                    // reads the free bytes
                    binaryReader.ReadUInt16();

                    // creates a face from those three datasets
                    stlFaces.Add(new XDTriangleFace(vertecies[0], vertecies[1], vertecies[2], normal));
                }

                xdObject.AddPoints(points);
                xdObject.AddFaces(stlFaces);
            }
            catch (IOException e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
            finally
            {
                if (binaryReader != null)
                {
                    binaryReader.Close();
                    binaryReader.Dispose();
                    binaryReader = null;
                }
            }
            return true;
        }

        private bool TextRead(string fullFilePath, out XDObject xdObject)
        {
            xdObject = new XDObject();
            StreamReader streamReader = null;

            try
            {
                FileInfo fi = new FileInfo(fullFilePath);
                streamReader = new StreamReader(fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read));

                // These patterns match anywhere in a line. "endsolid" also contains "solid" and
                // "endfacet" also contains "facet", so the end checks must come before the start
                // checks.
                Regex solidStartCheck = new Regex(("solid"));
                Regex solidEndCheck = new Regex(("endsolid"));
                Regex faceStartCheck = new Regex(("facet"));
                Regex faceEndCheck = new Regex(("endfacet"));

                // A null first line, from an empty file, makes IsMatch throw; the catch turns that
                // into false.
                string isBinary = streamReader.ReadLine();

                // if the first row is not the beginning of a solid object, it's not parseable text STL
                bool isParseable = solidStartCheck.IsMatch(isBinary);


                if (isParseable)
                {
                    List<XDTriangleFace> stlFaces = new List<XDTriangleFace>();
                    SortedSet<XDPoint> points = new SortedSet<XDPoint>(new PointComparer());

                    while (true)
                    {
                        string line = streamReader.ReadLine();
                        // The file ended before endsolid, so the text is rejected as a whole.
                        if (line == null)
                        {
                            OzLogger.Log(LogSource, LogLevel.Warning, "This does not seem like a text format STL. ");
                            return false;
                        }

                        bool lineIsEndOfSolid = solidEndCheck.IsMatch(line);
                        bool lineIsBeginningOfFace = faceStartCheck.IsMatch(line);

                        if (lineIsEndOfSolid)
                        {
                            break;
                        }
                        if (!lineIsBeginningOfFace)
                        {
                            OzLogger.Log(LogSource, LogLevel.Warning, "This is not a text format STL. ");
                            return false;
                        }

                        // append every line of a face to a stringbuilder
                        StringBuilder thisFace = new StringBuilder();
                        // Collects lines until one contains "endfacet"; that line itself is not
                        // added. If the file ends, IsMatch on null throws and the catch below
                        // returns false.
                        while (!faceEndCheck.IsMatch(line))
                        {
                            if (line == null)
                            {
                                break;
                            }
                            line = line.ToLower();
                            thisFace.Append(line).Append(Environment.NewLine);
                            line = streamReader.ReadLine();
                        }

                        // separate every vertex and normal out of the line list and then into points
                        List<XDPoint> verticesOfFace = GetPoints(GetLines(thisFace.ToString()));

                        // add the vertices to the point hashset
                        for (int i = 1; i < 4; i++)
                        {
                            points.Add(verticesOfFace[i]);
                        }

                        // create the face
                        stlFaces.Add(new XDTriangleFace(verticesOfFace[1], verticesOfFace[2], verticesOfFace[3], verticesOfFace[0]));
                    }

                    xdObject.AddPoints(points);
                    xdObject.AddFaces(stlFaces);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return false;
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader.Dispose();
                    streamReader = null;
                }
            }
            return true;
        }

        /// <summary>
        /// This method converts an XDObject into a binary format STL file containing triangle faces. These steps are taken for it to do so:
        /// 1. Creating a binary file, to be used for storing the XDObject
        /// 2. Leaving room for the 80 byte header and writing the number of triangles
        /// 3. Looping through all triangles in the XDObject and storing their normals and vertices in the file as floats
        /// 4. Writing the 'free bytes' after each triangle
        /// </summary>
        /// <param name="stlObj">The XDObject that should be converted.</param>
        /// <param name="fullFilePath">The full path and name of the file where the STL file should be saved to.</param>
        public static void BinaryWrite(XDObject stlObj, string fullFilePath)
        {
            BinaryWriter binaryWriter = null;

            // Writes the model to the file. 
            try
            {
                // FileMode.Create truncates an existing file. Seeking forward 80 bytes leaves the
                // header as zeros.
                binaryWriter = new BinaryWriter(new FileStream(fullFilePath, FileMode.Create), System.Text.Encoding.ASCII);
                binaryWriter.Seek(80, SeekOrigin.Current);
                // Faces.Count is an int, written as 4 bytes, the same size as the count the reader
                // expects.
                binaryWriter.Write(stlObj.Faces.Count);

                foreach (var f in stlObj.Faces)
                {
                    WritePoint(binaryWriter, f.N.Values);
                    // Faces hold point indexes, so every index must be valid in Points.
                    WritePoint(binaryWriter, stlObj.Points[f.A].Values);
                    WritePoint(binaryWriter, stlObj.Points[f.B].Values);
                    WritePoint(binaryWriter, stlObj.Points[f.C].Values);
                    // Writes a zero 2-byte attribute after each face.
                    binaryWriter.Write(ushort.MinValue);
                }
            }
            catch (IOException e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
                return;
            }
            finally
            {
                if (binaryWriter != null)
                {
                    binaryWriter.Dispose();
                    binaryWriter = null;
                }
            }
        }

        /// <summary>
        /// Writes the ASCII form with a fixed solid name; errors are logged, not thrown, so a
        /// caller cannot tell that writing failed.
        /// </summary>
        public static void TextWrite(string fullFilePath, XDObject xdObject)
        {
            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(fullFilePath, FileMode.Create);
                try
                {
                    using (var writer = new StreamWriter(fileStream))
                    {
                        writer.WriteLine("solid OpenSCAD_Model");

                        foreach (XDTriangleFaceIndexed triangle in xdObject.Faces)
                        {

                            writer.WriteLine(WriteNormal(triangle.N));
                            writer.WriteLine("    outer loop");
                            writer.WriteLine(WriteVertex(xdObject.Points[triangle.A]));
                            writer.WriteLine(WriteVertex(xdObject.Points[triangle.B]));
                            writer.WriteLine(WriteVertex(xdObject.Points[triangle.C]));
                            writer.WriteLine("    endloop");
                            writer.WriteLine("  endfacet");
                        }
                        writer.WriteLine("endsolid OpenSCAD_Model");
                        writer.Close();
                    }
                }
                catch (Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "An exception occured in function StreamWriter. " + e.Message);
                }

                fileStream.Close();
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "An exception occured in function FileStream. " + e.Message);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
        }

        /// <summary>
        /// The order of the floats follows the dictionary's enumeration order, which must be X, Y,
        /// Z for a valid file. A point with more or fewer than three axes breaks the 50-byte face
        /// record.
        /// </summary>
        private static void WritePoint(BinaryWriter binaryWriter, Dictionary<Axs.Name, double> points)
        {
            try
            {
                foreach (var f in points)
                {
                    binaryWriter.Write((float)f.Value);
                }
            }
            catch (IOException e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, e.Message);
            }
        }

        /// <summary>
        /// Text that cannot be parsed becomes 0, so a bad coordinate is read silently as the
        /// origin.
        /// </summary>
        private static double TryStringToDouble(string s)
        {
            double val;
            if (!CyneTraStrings.TryToDoubleInvariant(s, out val))
            {
                return 0;
            }

            return val;
        }

        private static XDPoint GetVertexOrNormal(string s)
        {
            // Also matches an empty token or "-", so such tokens are taken as coordinates that
            // parse as 0.
            Regex pointCheck = new Regex(@"^-?[0-9]*(?:\.[0-9]*)?(?:e[-+]?[0-9]+)?$");

            double[] coordinates = new double[3];

            int i = 0;

            s = s.ToLower();
            // A null separator array splits on any whitespace.
            string[] splitParts = s.Split((string[])null, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in splitParts)
            {
                if (pointCheck.IsMatch(part))
                {
                    // Dots are turned into commas before an invariant-culture parse. Which
                    // separator the parse accepts decides whether 1.5 reads as 1.5 or as something
                    // else.
                    coordinates[i] = TryStringToDouble(part.Replace(@".", @","));
                    i++;
                }
                // Missing coordinates stay 0, so "vertex 1 2" gives (1, 2, 0).
                if (i == 3) break;
            }

            return new XDPoint(coordinates[0], coordinates[1], coordinates[2]);
        }

        private static List<string> GetLines(string s)
        {
            List<string> checkLines = new List<string>();
            List<string> vertexOrFacetLines = new List<string>();

            Regex normalCheck = new Regex("facet normal");
            Regex vertexCheck = new Regex("vertex");

            s = s.ToLower();
            checkLines = s.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();

            foreach (var line in checkLines)
            {
                // Vertex lines are checked first; a line matching both is kept once.
                if (vertexCheck.IsMatch(line))
                {
                    vertexOrFacetLines.Add(line);
                }
                else if (normalCheck.IsMatch(line))
                {
                    vertexOrFacetLines.Add(line);
                }
            }

            return vertexOrFacetLines;
        }

        private static List<XDPoint> GetPoints(List<string> lines)
        {
            return lines.Select(GetVertexOrNormal).ToList();
        }

        // Stores the normal values inside an STL file strictly
        private static string WriteNormal(XDPoint normal)
        {
            // Commas are turned into dots so that a culture with a decimal comma still writes
            // STL-style numbers, for example "0,5" becomes "0.5".
            return new List<string>(3) { TryDoubleToString(normal.Get(Axs.Name.X)), TryDoubleToString(normal.Get(Axs.Name.Y)), TryDoubleToString(normal.Get(Axs.Name.Z)) }.
                Aggregate("  facet normal", (current, num) => current + " " + num).Replace(",", ".");
        }

        // Stores the vertex values inside an STL file strictly
        private static string WriteVertex(XDPoint vertex)
        {
            return new List<string>(3) { TryDoubleToString(vertex.Get(Axs.Name.X)), TryDoubleToString(vertex.Get(Axs.Name.Y)), TryDoubleToString(vertex.Get(Axs.Name.Z)) }.
                Aggregate("      vertex", (current, num) => current + " " + num).Replace(",", ".");
        }

        private static string TryDoubleToString(double d)
        {
            try
            {
                // Uses the current culture; WriteNormal and WriteVertex turn the comma back into a
                // dot.
                return Convert.ToString(d);
            }
            catch
            {
                return "0.0";
            }
        }

        #endregion


    }
}
