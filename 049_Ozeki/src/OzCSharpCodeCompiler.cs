/*
 * Defines the abstract compiler service reached through the static Instance. A concrete subclass
 * installs itself via SetInstance, and callers then use Instance to compile source with a code
 * provider, run it, create a type from the compiled result or invoke a static method on it.
 * Instance stays null until some subclass calls SetInstance, so callers check it first.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public abstract class OzCSharpCodeCompiler
    {
        public static OzCSharpCodeCompiler Instance { get; private set; }
        protected static void SetInstance(OzCSharpCodeCompiler instance)
        {
            Instance = instance;
        }

        protected OzCSharpCodeCompiler() { }

        public abstract string CompileAndRun(OzCSharpCodeProvider codeProvider, string contentCode, List<string> references, OzMessage env, OzCompilerType type = OzCompilerType.CSharp);

        /// <summary>
        /// The returned object is opaque to callers and is meant to be passed back unchanged into
        /// InvokeStaticMethod and CreateInstance.
        /// </summary>
        public abstract object Compile(OzCSharpCodeProvider codeProvider, string primarSource, List<string> references,
                                       out List<string> errorList, List<string> additionalSources,
                                       OzCompilerType type = OzCompilerType.CSharp);


        public abstract void InvokeStaticMethod(object compileResult, string typeName, string methodName,
                                                object[] methodParameters, out string runTimeError);

        public abstract object CreateInstance(object compileResult, string typeName,
                                              object[] constructorParameters, out string runTimeError);
    }
}
