using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Ozeki
{
    /// <summary>
    /// Provides basic functions to compile and run CSharpCode
    /// </summary>
    public class OzCSharpCodeProvider
    {
        /// <summary>
        /// Static and shared by all providers, so AddUsing affects every instance and the formula
        /// wrapper.
        /// </summary>
        protected static List<string> usings = new List<string>( // is used in derived providers
            new[]
            {
                "System",
                "System.Globalization",
                "System.Text.RegularExpressions",
                "Ozeki"
            });

        protected static List<string> references = new List<string>( // is used in derived providers
            new[]
            {
                "System.dll",
                "mscorlib.dll",
                OzReflection.GetAssemblyLocation("Ozeki.Base"),
                OzReflection.GetAssemblyLocation("Ozeki.Common"),
                OzReflection.GetAssemblyLocation("Ozeki.Libs.OZX")
            });

        public bool AddUsing(string newUsing)
        {
            return AddToList(usings, newUsing);
        }

        public bool AddReference(string newReference)
        {
            return AddToList(references, newReference);
        }

        /// <summary>
        /// Returns true only when the element was new; empty and duplicate values are ignored.
        /// </summary>
        bool AddToList(List<string> list, string newElement)
        {
            if (string.IsNullOrEmpty(newElement))
                return false;

            if (!list.Contains(newElement))
            {
                list.Add(newElement);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compiles and Runs a C# code, sets variables and returns with a string
        /// </summary>
        /// <param name="env"></param>
        /// <param name="contentCode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string CompileAndRun(OzMessage env, string contentCode, OzCompilerType type = OzCompilerType.CSharp)
        {
            if (OzCSharpCodeCompiler.Instance != null)
                return OzCSharpCodeCompiler.Instance.CompileAndRun(this, contentCode, references, env, type);
            return "Unknown error";
        }

        public void Compile(string sourceCode, out List<string> errorList, OzCompilerType type = OzCompilerType.CSharp)
        {
            Compile(sourceCode, out errorList, references, null, type);
        }

        public object Compile(string sourceCode, out List<string> errorList, List<string> referencedAssemblies, List<string> additionalSources,  OzCompilerType type = OzCompilerType.CSharp )
        {
            if (OzCSharpCodeCompiler.Instance != null)
                return OzCSharpCodeCompiler.Instance.Compile(this, sourceCode, referencedAssemblies, out errorList, additionalSources, type);
            // Without a registered compiler this yields a one-item error list, which the formula
            // form shows as a failure.
            errorList = new List<string>();
            errorList.Add("Unknown error");

            return null;
        }


        /// <summary>
        /// This method may wary depending on the content you (or Ozeki) wish to inject at the begining of your code
        /// </summary>
        public virtual string BuildCode(string contentCode)
        {
            return contentCode;
        }
    }
}
