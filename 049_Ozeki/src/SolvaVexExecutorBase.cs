using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// This class allows scripting code in Ozeki PBX.
    /// It allows you to compile code and execute it.
    /// </summary>
    public class SolvaVexExecutorBase
    {
        /// <summary>
        /// Log source used when an event handler throws, so a faulty display handler is logged
        /// instead of breaking compilation.
        /// </summary>
        public OzLogSource LogSourceRef = OzLogSource.Create("Code executor base");
        protected object RunningInstance = null;
        public OzCompilerType CompilerType;
        List<string> referencedAssemblies;

        /// <summary>
        /// Initializes a new instance of SolvaVexExecutorBase
        /// </summary>
        public SolvaVexExecutorBase()
        {
            referencedAssemblies = new List<string>();
            CompilerType = OzCompilerType.CSharp;
        }

        /// <summary>
        /// The given list replaces the empty default and is used directly, so references added
        /// during Compile accumulate in the caller's list.
        /// </summary>
        public SolvaVexExecutorBase(List<string> assemblies) : this()
        {
            this.referencedAssemblies = assemblies;
        }

        /// <summary>
        /// Compiles a code
        /// </summary>
        /// <param name="src">The source code of the code</param>
        /// <param name="filePath">The file path of the code</param>
        /// <returns>The compiled code. Null if the compilation was not successful</returns>
        public object Compile(string src, string filePath)
        {
            List<string> errors;
            return Compile(src, filePath, out errors);
        }

        /// <summary>
        /// Compiles a code
        /// </summary>
        /// <param name="src">The source code of the code</param>
        /// <param name="filePath">The file path of the code</param>
        /// <param name="errors">Returns the compilation errors. Null if the compilation was successful</param>
        /// <returns>The compiled code. Null if the compilation was not successful</returns>
        public virtual object Compile(string src, string filePath, out List<string> errors)
        {
            var codeProvider = GetCodeProvider();
            var additionalSources = new List<string>();
            src = InjectAdditionalSources(src, additionalSources);
            // This is the same list object, not a copy, so each Compile call appends the derived
            // class's references to it again.
            var references = referencedAssemblies;
            AddReferencedAssemblies(references);
            var compileResult = codeProvider.Compile(src, out errors, references, additionalSources, CompilerType);
            // Raised after compilation, so handlers that clear the old error display run before
            // the new results or errors are shown.
            CallOnCompileStarted();
            // A null or empty error list both count as success; the result is returned either way,
            // and Run checks the errors itself.
            if (errors == null || errors.Count==0)
            {
                CallOnDisplayResults("Compiled successfully");
                return compileResult;
            }
            else
            {
                CallOnDisplayErrors(errors);
                return compileResult;
            }
        }

        /// <summary>
        /// Injected additional sources. May overload to inject additional code to the script.
        /// </summary>
        /// <param name="src">The script source</param>
        /// <param name="additionalSources">The additional sources</param>
        /// <returns>The modified source</returns>
        protected virtual string InjectAdditionalSources(string src, List<string> additionalSources)
        {
            return src;
        }

        protected virtual void AddReferencedAssemblies(List<string> assemblies)
        {
        }

        protected virtual OzCSharpCodeProvider GetCodeProvider()
        {
            return new OzCSharpCodeProvider();
        }
        #region Events

        /// <summary>
        /// This event is triggered when the "compile" is started.
        /// </summary>
        public event EventHandler<EventArgs> OnCompileStarted;
        public void CallOnCompileStarted()
            => OnCompileStarted.Raise(null, new EventArgs(), (ex) => {
                OzLogger.Log(LogSourceRef, LogLevel.Error, "Error while clearing compile error display. " + ex.ToString());
            });

        /// <summary>
        /// This event is triggered to show the compile results (usualy on GUI).
        /// </summary>
        public event EventHandler<OzEventArgs<List<string>>> OnDisplayResults;
        /// <summary>
        /// Null or empty text raises no event, so callers may pass an unset error string without
        /// checking it.
        /// </summary>
        public void CallOnDisplayResults(string error)
        {
            if(string.IsNullOrEmpty(error)) { return; }
            CallOnDisplayResults(new List<string>() { error });
        }
        public void CallOnDisplayResults(List<string> error)
            => OnDisplayResults.Raise(null, new OzEventArgs<List<string>>(error), (ex) =>
            {
                OzLogger.Log(LogSourceRef, LogLevel.Error, "Error while displaying results in code execution. " + ex.ToString());
            });

        /// <summary>
        /// This event is triggered to show compile errors
        /// </summary>
        public event EventHandler<OzEventArgs<List<string>>> OnDisplayErrors;
        /// <summary>
        /// Same null or empty guard, which lets Run and Execute forward a runtime error
        /// unconditionally.
        /// </summary>
        public void CallOnDisplayErrors(string error)
        {
            if(string.IsNullOrEmpty(error)) { return; }
            CallOnDisplayErrors(new List<string>() {error});
        }
        public void CallOnDisplayErrors(List<string> error)
        {
            var ev = new OzEventArgs<List<string>>(error);
            OnDisplayErrors.Raise(null, ev, (ex) =>
            {
                OzLogger.Log(LogSourceRef, LogLevel.Error, "Error while displaying errors in code execution. " + ex.ToString());
            });
        }
        #endregion

        /// <summary>
        /// Stops the execution of the code that has been started with Run
        /// </summary>
        public virtual void Stop()
        {
            this.RunningInstance = null;
        }

        /// <summary>
        /// This method is used to compile and run the code
        /// </summary>
        /// <param name="src">The source code to run</param>
        /// <param name="filePath">The path to the code</param>
        public virtual void Run(string src, string filePath = null)
        {
            // Drops any previous instance first, so a failed compile leaves nothing running rather
            // than the old script.
            Stop();

            List<string> errors;
            var compileResults = Compile(src, filePath, out errors);
            if (compileResults == null) return; //compile failed
            if (errors != null && errors.Count > 0) return; //compile has errors
            string runTimeError;
            // The script must define Ozeki.Program with a parameterless constructor; otherwise
            // RunningInstance stays null and Execute is skipped.
            RunningInstance = OzCSharpCodeCompiler.Instance.CreateInstance(compileResults, "Ozeki.Program", new object[]{ }, out runTimeError);
            CallOnDisplayErrors(runTimeError);
            if (RunningInstance == null) return; //instance creation failed
            Execute();
        }

        protected virtual void Execute()
        {

        }

        /// <summary>
        /// Invokes a method of a given object
        /// </summary>
        /// <param name="obj">The object to invoke the method with</param>
        /// <param name="methodName">The method name to invoke</param>
        /// <param name="parametersArray">The parameters of the function to call</param>
        /// <param name="runTimeError">The error that has occured on message is invoking</param>
        protected void InvokeMethod(object obj, string methodName, object[] parametersArray, out string runTimeError)
        {
            runTimeError = null;
            try
            {
                Type type = obj.GetType();
                if (type ==null)
                    return;
                var method = type.GetMethod(methodName);
                if (method == null)
                    return;
                method.Invoke(obj, parametersArray);
            }
            catch (Exception ex)
            {
                runTimeError = "Error while calling '" + methodName + "': " + (ex.InnerException ?? ex).ToString();
                return;
            }
        }

    }
}
