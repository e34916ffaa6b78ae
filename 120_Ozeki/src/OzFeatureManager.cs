using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The program's list of features, in the order they were added. The kernel adds the features,
    /// initializes them, adds their sitemap nodes, starts them and at the end stops them in reverse
    /// order. A feature added after initialization (or after start) is brought to the same state
    /// at once.
    /// </summary>
    public class OzFeatureManager
    {
        private static readonly object _sync = new object();
        private static OzFeatureManager _instance;

        private readonly List<OzFeature> _features = new List<OzFeature>();
        private bool _initialized;
        private bool _started;

        public static OzFeatureManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                lock (_sync)
                {
                    return _instance ??= new OzFeatureManager();
                }
            }
        }

        public static OzLogSource LogSource = OzLogSource.Create("Features");

        /// <summary>
        /// A copy of the list, safe to walk while features are added.
        /// </summary>
        public List<OzFeature> Features
        {
            get
            {
                lock (_features)
                {
                    return new List<OzFeature>(_features);
                }
            }
        }

        /// <summary>
        /// A feature already in the list is not added again and keeps its first place.
        /// </summary>
        public void Add(OzFeature feature)
        {
            if (feature == null)
            {
                return;
            }
            lock (_features)
            {
                if (_features.Contains(feature))
                {
                    return;
                }
                _features.Add(feature);
            }

            if (_initialized)
            {
                feature.Initialize();
            }
            if (_started)
            {
                feature.Start();
                feature.StartCompleted();
            }
        }

        public void AddFeatures(OzFeature[] features)
        {
            foreach (var feature in features)
            {
                Add(feature);
            }
        }

        /// <summary>
        /// The features every kernel has: logging, configuration, background jobs, embedded
        /// resources and the platform extensions.
        /// </summary>
        public void AddStandardFeatures()
        {
            Add(OzFeatureLogging.Instance);
            Add(OzFeatureConfig.Instance);
            Add(OzFeatureBackground.Instance);
            Add(OzFeatureEmbeddedResources.Instance);
            Add(OzFeatureExtensionsPlatform.Instance);
        }

        public void InitializeFeatures()
        {
            _initialized = true;
            foreach (var feature in Features)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Initializing feature " + feature.Name);
                feature.Initialize();
            }
            OzLogger.Log(LogSource, LogLevel.Info, "Features initialized: " + Features.Count);
        }

        public void AddFeatureSitemapNodes()
        {
            foreach (var feature in Features)
            {
                feature.AddSitemapNodes();
            }
        }

        public void StartFeatures()
        {
            _started = true;
            foreach (var feature in Features)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Starting feature " + feature.Name);
                feature.Start();
            }
            OzLogger.Log(LogSource, LogLevel.Info, "Features started: " + string.Join(", ", Features.Select(f => f.Name)));
        }

        public void StartCompletedFeatures()
        {
            foreach (var feature in Features)
            {
                feature.StartCompleted();
            }
        }

        /// <summary>
        /// Last added is stopped first, so a feature stops before those it was built on.
        /// </summary>
        public void StopFeatures()
        {
            _started = false;
            var features = Features;
            features.Reverse();
            foreach (var feature in features)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Stopping feature " + feature.Name);
                feature.Stop();
            }
        }
    }
}
