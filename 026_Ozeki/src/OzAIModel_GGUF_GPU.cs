namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel
    {
        /// <summary>
        /// True only for two or more CUDA devices; zero and one both return false.
        /// </summary>
        private bool hasMultipleCUDADevices()
        {
            if (OzFeatureAIGGUF.CudaDeviceCount > 1)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the GPU info that was returned after the model the singleton
        /// static executor is loaded, i.e. indicates which GPU is serving stateless
        /// completion requests. Returns "GPU not assigned" if the model is not loaded.
        /// </summary>
        [OzA_Details_ControlTable("GPU info",Section  = "State", Order = 10) ]
        public string GPUInformation
        {
            // Reads the executor's state, so it reflects only the currently loaded model and
            // changes after Stop.
            get
            {
                if (executor == null)
                    return "GPU not assigned";
                else
                    return executor.StateInformation;
            }
        }
    }
}
