/*
 * Loads the GGUF model on start. PerformStart runs the load on the dedicated CUDA thread when one
 * exists and otherwise on the calling thread. Both paths take lock(this), call PerformStartSafe,
 * and copy any failure into executorLoadError, which GenerateText later puts into its reply.
 * PerformStartSafe parses the file header, rejects the flux architecture, builds ModelParams from
 * the settings, and loads the weights and the executor into the shared fields.
 */
using System;
using System.Text.Json;
using System.Threading;
using LLama;
using LLama.Common;
using LLama.Native;

namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel
    {
        protected sealed override bool PerformStart(out string errorMessage)
        {
            bool ret = false;
            
            // A non-null CUDA thread means the load must run as a job on that thread.
            if (OzFeatureAIGGUF.Instance.CUDAThread != null)
            {
                ret = PerformStartInThread(out errorMessage);
            }
            else
            {
                ret = PerformStartNormal(out errorMessage);
            }

            return ret;
        }

        protected bool PerformStartNormal(out string errorMessage)
        {
            // Serializes concurrent starts. A caller that enters after a successful load finds
            // executor set and gets true at once.
            lock (this)
            {
                bool ret = PerformStartSafe(out errorMessage);

                if (!ret)
                {
                    // Kept so that GenerateText can include the reason in its reply when executor
                    // is null.
                    executorLoadError = errorMessage;
                    OzLogger.Log(LogSource, LogLevel.Error, "Model startup failed. Check the LLama logs by clicking on Tools in the Ozeki AI studio app");
                }

                return ret;
            }
        }

        protected bool PerformStartInThread(out string error)
        {
            OzFeatureAIGGUF.Instance.Initialize();

            bool ret = false;
            // The job lambda captures these locals. They are read only after the wait below, so
            // the job's results are visible to the caller.
            string errorMessage = null;

            // A new unsignaled event is created for each call and stored in the shared
            // startFinished field.
            startFinished = new ManualResetEvent(false);

            // Define the function to be executed by the dedicated thread
            OzFeatureAIGGUF.Instance.CUDAThread.RunJobSync("OzAIModel_GGUF/PerformStart", () =>
            {
                // The same lock as PerformStartNormal, so both paths exclude each other for this
                // instance.
                lock (this)
                {
                    // An exception here is only logged. ret keeps the value it had, which is false
                    // unless PerformStartSafe returned, and errorMessage keeps its value as well.
                    try
                    {
                        ret = PerformStartSafe(out errorMessage);

                        if (!ret)
                        {
                            executorLoadError = errorMessage;
                            OzLogger.Log(LogSource, LogLevel.Error, "Model startup failed. Check the LLama logs by clicking on Tools in the Ozeki AI studio app.");
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Model startup error. " + ex.Message);
                    }
                }

                // Placed after the try/catch, so it is reached even when an exception was caught,
                // and the waiting caller is released.
                startFinished.Set();
            });

            // Blocks until the job sets the event, so the caller never reads ret and errorMessage
            // before they are assigned.
            startFinished.WaitOne();

            error = errorMessage;

            return ret;
        }

        protected bool PerformStartSafe(out string error)
        {
            // Runs on every start, before the already-loaded check, and outside the try block. An
            // exception from it reaches the caller.
            OzFeatureAIGGUF.Instance.InitCuda();

            error = null;

            // Once loaded, the model is never reloaded here. Settings changed afterwards apply
            // only after PerformStop clears executor.
            if (executor != null)
                return true;

            // Clears the error from an earlier failed start.
            executorLoadError = "";

            try
            {
                OzLogger.Log(LogSource, LogLevel.Information, "Using model: " + modelPath);

                // The lock object returned for this path is held while the header is parsed and
                // the weights are loaded, so other code locking the same object waits.
                lock (GetModelFileLock(modelPath))
                {
                    // The header is parsed before the weights. A missing file, a wrong magic
                    // number or an unsupported version fails here without loading any weights.
                    if (loadModel(modelPath, out GGUFFile, out string loadModelError) == false)
                    {
                        error = "Model loaded failed. " + loadModelError;
                        return false;
                    }

                    // Architecture is the general.architecture metadata string, or empty when it
                    // is absent. Only "flux" is rejected.
                    if ( GGUFFile.Architecture == "flux")
                    {
                        error = "Flux model achitecture is not supported. Load it into a Diffusion model instead.";
                        return false;
                    }

                    ModelParams modelParams = createSessionParameters(); ;

                    // The executor and model fields are assigned directly through the out
                    // parameters.
                    if (createStateLessExecutorOzeki(modelParams, out executor, out model, out error) == false)
                    {
                        error = "Could not create model executor. " + error;
                        return false;
                    }
                }

                OzLogger.Log(LogSource, LogLevel.Information, "Model loaded successfully.");

                return true;
            }
            catch (Exception ex)
            {
                // Catches exceptions from the header parse, from LLamaWeights.LoadFromFile and
                // from ModelParams creation. The message is extended with tuning hints for context
                // size, main GPU and split mode.
                error = "Model load error. " + ex.Message+ " Try to reduce the context size. If you have multiple GPUs, try to set the main GPU to another value (e.g. 1 or 2) and try to use Layer as the GPU split mode.";
               
                return false;
            }
        }

        private void startSession()
        {
        }

        /// <summary>
        /// Generates the model parameters based on the instance's properties.
        /// </summary>
        private ModelParams createSessionParameters()
        {
            // The same modelPath that was parsed above is passed to the library.
            ModelParams parameters = new ModelParams(modelPath);

            parameters.ContextSize = (uint)this.ContextWindowSize;
            parameters.GpuLayerCount = this.GPULayers;

            // Enum values not listed here leave the library default split mode in place.
            switch(GPUSplitMode)
            {
                case OzEnum_AIModelSplitMode.None:
                    parameters.SplitMode = LLama.Native.GPUSplitMode.None;
                    break;

                case OzEnum_AIModelSplitMode.Rows:
                    parameters.SplitMode = LLama.Native.GPUSplitMode.Row;
                    break;

                case OzEnum_AIModelSplitMode.Layers:
                    parameters.SplitMode = LLama.Native.GPUSplitMode.Layer;
                    break;
            }

            parameters.MainGpu = this.GPUToUse;
            parameters.FlashAttention = this.UseFlashAttention;

            return parameters;
        }

       
        /// <summary>
        /// Creates a fully loaded executor object, i.e. there is no need to call LoadModelAsync() on the
        /// returned object. The method accepts a property set in a ModelParams instance, the parameters will
        /// be used to create the executor.
        /// </summary>
        /// <param name="executor">Will contain the executor on method return</param>
        /// <param name="parameters">Will be used to initialize the executor</param>
        /// <param name="error">Will contain an error message on method return if the return value is false</param>
        /// <returns>Return true if the method succeeedds, false otherwise</returns>
        private bool createStateLessExecutorOzeki(ModelParams parameters, out StatelessExecutorOzeki executor,
                                                  out LLamaWeights model, out string error)
        {
            // Outside the try block, so a load failure propagates to the catch in PerformStartSafe
            // rather than to the catch below.
            model = LLamaWeights.LoadFromFile(parameters);

            logModelDetails(model);

            try
            {
                // ApplyTemplate is set on the executor at construction. Only exceptions from this
                // constructor are turned into a false return.
                executor = new StatelessExecutorOzeki(model, parameters, null)
                {
                    ApplyTemplate = true
                };

                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                executor = null;
                return false;
            }
        }

        private void logModelDetails(LLamaWeights model)
        {
            // The "#,##0" format adds digit grouping, so 8030261248 is logged as "8,030,261,248"
            // under a culture that uses commas.
            OzLogger.Log(LogSource, LogLevel.Information, "Model context size: " + model.ContextSize.ToString("#,##0") + " tokens");
            OzLogger.Log(LogSource, LogLevel.Information, "Model parameter count: " + model.ParameterCount.ToString("#,##0"));
            OzLogger.Log(LogSource, LogLevel.Information, "Model size: " + model.SizeInBytes.ToString("#,##0") + " bytes (" + CyneTraStrings.ReadableFileSize(model.SizeInBytes) + ")");
            OzLogger.Log(LogSource, LogLevel.Information, "Model embedding vector length:" + model.EmbeddingSize.ToString("#,##0"));
        }

        /// <summary>
        /// Parses the GGUF file header and logs its details.
        /// </summary>
        private bool loadModel(string path, out OzGGUFFile GGUFFile, out string error)
        {
            // Create supplies the failure reason: no path, file not found, not a GGUF file,
            // unsupported version, or truncated or unreadable data.
            if (!OzGGUFFile.Create(path, out GGUFFile, out error))
                return false;

            OzLogger.Log(LogSource, LogLevel.Information, "[GGUF] Version: " + GGUFFile.VersionNumber);
            OzLogger.Log(LogSource, LogLevel.Information, "[GGUF] Metas: " + GGUFFile.MDCount);
            OzLogger.Log(LogSource, LogLevel.Information, "[GGUF] Tensors: " + GGUFFile.TensorCount);
            OzLogger.Log(LogSource, LogLevel.Information, "[GGUF] Architecture: " + GGUFFile.Architecture);

            // Logs one "key: value" line per metadata entry as a single entry.
            string metaDescriptions = GGUFFile.MetaDescriptions();
            OzLogger.Log(LogSource, LogLevel.Information, "[GGUF]", metaDescriptions, false, false);

            return true;
        }


    }
}
