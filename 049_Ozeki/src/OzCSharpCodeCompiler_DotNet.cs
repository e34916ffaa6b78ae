using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// This is an Implementation for .Net Framework
    /// </summary>
    public class OzCSharpCodeCompiler_DotNet : OzCSharpCodeCompiler
    {
        public static void TakeOver()
        {
            SetInstance(new OzCSharpCodeCompiler_DotNet());
        }

        private OzCSharpCodeCompiler_DotNet() //Private constructor to make the class a Singleton
        {
        }

        /// <summary>
        /// Compiles and Runs a C# code, sets variables and returns with a string
        /// </summary>
        /// <param name="codeProvider"></param>
        /// <param name="contentCode"></param>
        /// <param name="references"></param>
        /// <param name="env"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public override string CompileAndRun(OzCSharpCodeProvider codeProvider, string contentCode, List<string> references, OzMessage env, OzCompilerType type = OzCompilerType.CSharp)
        {
            string ret = null;
            // No additional sources are passed, so only the provider-wrapped contentCode is
            // compiled.
            CompilerResults compiledResult = CompileCode(
                codeProvider, contentCode, references, out var errList, null);
            string runTimeError = null;
            // A null list means success, but it is also null when CompileCode threw and returned
            // null. In that case RunCode's access to the null result throws inside its try, and
            // that exception message comes back as the run-time error.
            if (errList == null)
            {
                ret = RunCode(compiledResult, env, out runTimeError);
            }
            else
            {
                // Only the first entry is returned, and the loop in CompileCode collects every
                // compiler message, warnings included, so this may be a warning that was listed
                // before the first error.
                if (errList.Count > 0)
                    return errList[0];
            }

            // A run-time error message takes precedence over any result string.
            if (runTimeError != null) return runTimeError;

            return ret;
        }

        public override object CreateInstance(object compileResult, string typeName, object[] constructorParameters, out string runTimeError)
        {
            runTimeError = null;
            if (compileResult == null) return null;

            // If compileResult is not a CompilerResults, the cast gives null and the next access
            // throws, which the catch turns into runTimeError.
            var compilerResults = compileResult as CompilerResults;
            try
            {
                // Types are looked up only in the first module of the in-memory assembly, and
                // typeName must be the namespace-qualified name.
                var program = compilerResults.CompiledAssembly.GetModules()[0];
                if (program == null) return null;

                Type mytype = program.GetType(typeName);
                if (mytype == null) return null;

                // Activator picks the constructor matching the argument types; a missing match or
                // a throwing constructor ends in the catch. A type that is not found returns null
                // with runTimeError still null.
                return Activator.CreateInstance(mytype, constructorParameters);
            }
            catch (Exception ex)
            {
                runTimeError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Invokes a static method of the code
        /// </summary>
        /// <param name="compileResult">The compiled code</param>
        /// <param name="typeName">The type name to invoke the method</param>
        /// <param name="methodName">The method name to invoke</param>
        /// <param name="methodParameters">The parameters to call the method with</param>
        /// <param name="runTimeError">The run time error if occured</param>
        public override void InvokeStaticMethod(object compileResult, string typeName, string methodName, object[] methodParameters, out string runTimeError)
        {
            runTimeError = null;
            if (compileResult == null) return;

            var compilerResults = compileResult as CompilerResults;
            try
            {
                var program = compilerResults.CompiledAssembly.GetModules()[0];
                if (program == null) return;

                Type mytype = program.GetType(typeName);

                if (mytype == null) return;

                // GetMethod by name alone finds only public methods, and an overloaded name throws
                // AmbiguousMatchException, which the catch reports.
                var methodInfo = mytype.GetMethod(methodName);
                if (methodInfo == null)
                    return;

                // The null target makes this a static call. An exception thrown by the invoked
                // method arrives wrapped in TargetInvocationException, so runTimeError holds the
                // wrapper's message.
                methodInfo.Invoke(null, methodParameters);
            }
            catch (Exception ex)
            {
                runTimeError = ex.Message;
            }
        }

        public override object Compile(OzCSharpCodeProvider codeProvider, string contentCode, List<string> references, out List<string> errorList, List<string> additionalSources,
            OzCompilerType type = OzCompilerType.CSharp)
        {
            // The CompilerResults is returned even when it contains errors, so callers test
            // errorList, not the return value, for success.
            return CompileCode(codeProvider, contentCode, references, out errorList, additionalSources, type);
        }
        private CompilerResults CompileCode(OzCSharpCodeProvider codeProvider, string primarySourceCode,
            List<string> references, out List<string> errorList,
            List<string> additionalSources,
            OzCompilerType type = OzCompilerType.CSharp)
        {
            try
            {
                // Output is an in-memory library rather than an executable, with optimization on
                // and warnings not failing the build.
                var codeParams = new CompilerParameters
                {
                    GenerateInMemory = true,
                    TreatWarningsAsErrors = false,
                    GenerateExecutable = false,
                    CompilerOptions = "/optimize"
                };

                // A null references list throws here and lands in the catch below.
                codeParams.ReferencedAssemblies.AddRange(references.ToArray());

                // The language provider is chosen by the nice type name attached to the
                // OzCompilerType value.
                var codeProv = OzRoslynCodeProvider.CreateProvider(OzA_NiceTypeName.Get(type));
                if (additionalSources == null)
                    additionalSources = new List<string>();
                var primarySource = codeProvider.BuildCode(primarySourceCode);
                // The wrapped primary source is inserted at index 0 of the caller's list itself,
                // so a list passed in gains this entry.
                additionalSources.Insert(0, primarySource);

                CompilerResults compileResult = codeProv.CompileAssemblyFromSource(
                    codeParams, additionalSources.ToArray());
                // Warnings alone leave HasErrors false, so a build with only warnings reports a
                // null errorList.
                if (!compileResult.Errors.HasErrors)
                {
                    errorList = null;
                }
                else
                {
                    errorList = new List<string>();
                    foreach (var error in compileResult.Errors)
                    {
                        errorList.Add(error.ToString());
                    }
                }

                return compileResult;
            }
            catch
            {
                // Any exception gives a null result together with a null errorList.
                errorList = null;
                return null;
            }
        }

        private string RunCode(CompilerResults compiledResult, OzMessage env, out string errorList)
        {
            string result = null;
            errorList = null;
            try
            {
                // RunCode expects the shape produced by OzCSharpCodeProvider_Formula.BuildCode: a
                // static Execute method inside SolvaVexProviderNamespace.SolvaVexProviderClass.
                Module program = compiledResult.CompiledAssembly.GetModules()[0];

                Type mytype = null;
                MethodInfo methodInfo = null;
                if (program != null)
                {
                    mytype = program.GetType("SolvaVexProviderNamespace.SolvaVexProviderClass");
                }

                if (mytype != null)
                {
                    methodInfo = mytype.GetMethod("Execute");
                }

                // If the type or the method is missing, result stays null and no error is set, so
                // CompileAndRun returns null.
                if (methodInfo != null)
                {
                    object o = methodInfo.Invoke(null, new object[] { env });
                    // The cast throws if Execute returns a non-string, and that message becomes
                    // the error; an exception inside Execute shows up as the
                    // TargetInvocationException message.
                    result = (string)o;
                }
            }
            catch (Exception ex)
            {
                errorList = ex.Message;
            }

            return result;
        }
    }
}
