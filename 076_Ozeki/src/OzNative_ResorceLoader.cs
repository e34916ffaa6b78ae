/*
 * Copies an embedded resource out of a named assembly into a file under a target directory,
 * reporting success as a bool with the reason in an out string. Without an explicit resource name,
 * the first manifest resource whose name ends with the file name is used. Any exception along the
 * way is caught and turned into an error message rather than rethrown.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ozeki
{
    public class OzNative_ResorceLoader
    {
        
        public static bool ExtractResourceToPath(string assemblyname, string filename, string destdir, out string errorMessage, string resourceName = "", bool overwrite = false)
        {
            errorMessage = null;
            
            try
            {
                string outputFilePath = Path.Combine(destdir, filename);
                // An existing file counts as success unless overwrite is set, so the copy already
                // on disk is kept untouched.
                if (!overwrite && File.Exists(outputFilePath))
                {
                    return true;
                }

                Assembly assembly = Assembly.Load(assemblyname);
                if (assembly == null)
                {
                    errorMessage = "Could not load assembly";
                    return false;
                }
                
                if(String.IsNullOrEmpty(resourceName))
                { 
                    foreach (string res in assembly.GetManifestResourceNames())
                    {
                        // Suffix match: with filename "a.dll", a resource named "Ns.Res.a.dll"
                        // matches, but so would "Ns.xa.dll"; the first match in
                        // GetManifestResourceNames order wins.
                        if (res.EndsWith(filename))
                        {
                            resourceName = res;
                            break;
                        }
                    }
                }
                
                if (String.IsNullOrEmpty(resourceName))
                {
                    errorMessage = "Could not find resource name in Assembly";
                    return false;
                }

                using (Stream resourceStream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (resourceStream == null)
                    {
                        errorMessage = "Could not load resource data";
                        return false;
                    }

                    // The whole resource is read into memory in one Read call, with the array
                    // sized from the stream's Length.
                    byte[] resourceData = new byte[resourceStream.Length];
                    resourceStream.Read(resourceData, 0, resourceData.Length);

                    ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(outputFilePath));
                    File.WriteAllBytes(outputFilePath, resourceData);
                    
                }

            }
            catch (Exception ex)
            {
                // The message names destdir, not the full output path, and appends the exception's
                // message text.
                errorMessage = "Could not save resource to '" + destdir + "'. " + ex.Message;
                return false;
            }

            return true;
        }
    }
}
