using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// A handler the web server offers each request in turn: the first filter whose
    /// ProcessHttpRequest returns true has answered it.
    /// </summary>
    public abstract class OzHttpRequestFilter
    {
        /// <summary>
        /// Where the filter logs; set by the server when the filter is added.
        /// </summary>
        public OzLogSource LogSource = OzFeatureWebserver.LogSourceRequestFilters;

        public virtual string Name
        {
            get { return GetType().Name; }
        }

        public bool IsStarted { get; protected set; }

        /// <summary>
        /// Answers the request and returns true, or returns false to leave it to the next filter.
        /// </summary>
        public abstract bool ProcessHttpRequest(IOzHttpListenerContext context);

        /// <summary>
        /// The same for servers that handle requests asynchronously.
        /// </summary>
        public virtual Task<bool> ProcessHttpRequestAsync(IOzHttpListenerContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(ProcessHttpRequest(context));
        }

        public virtual void Start()
        {
            IsStarted = true;
        }

        public virtual void Stop()
        {
            IsStarted = false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
