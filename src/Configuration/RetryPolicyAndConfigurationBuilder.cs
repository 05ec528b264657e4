/*
 * Defines the retry settings and a fluent builder that fills in one CalrezoConfiguration object.
 * Each With or On method sets one part of that object and returns the builder so that calls can be
 * chained. Build returns that same object, so calls made to the builder after Build still change
 * the configuration already handed out.
 */
using System;
using System.Net.Http;

namespace BridaRio.Configuration
{
    public sealed class RetryPolicy
    {
        public int MaxRetries { get; set; }
        public TimeSpan InitialDelay { get; set; }
        public double BackoffMultiplier { get; set; }
        public TimeSpan MaxDelay { get; set; }

        public RetryPolicy()
        {
            MaxRetries = 3;
            InitialDelay = TimeSpan.FromMilliseconds(200);
            BackoffMultiplier = 2;
            MaxDelay = TimeSpan.FromSeconds(10);
        }
    }

    public sealed class CalrezoConfigurationBuilder
    {
        private readonly CalrezoConfiguration _configuration = new CalrezoConfiguration();

        public CalrezoConfigurationBuilder WithBaseUrl(string baseUrl)
        {
            _configuration.BaseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
            return this;
        }

        public CalrezoConfigurationBuilder WithTimeout(TimeSpan timeout)
        {
            // Rounded up to whole seconds: a timeout is never shorter than asked.
            _configuration.TimeoutSeconds = (int)Math.Ceiling(timeout.TotalSeconds);
            return this;
        }

        public CalrezoConfigurationBuilder OnError(Action<string> onError)
        {
            _configuration.OnError = onError ?? throw new ArgumentNullException(nameof(onError));
            return this;
        }

        public CalrezoConfigurationBuilder OnInitialized(Action onInitialized)
        {
            _configuration.OnInitialized = onInitialized ?? throw new ArgumentNullException(nameof(onInitialized));
            return this;
        }

        public CalrezoConfigurationBuilder WithMaxConcurrentRequests(int maxRequests)
        {
            if (maxRequests <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxRequests), "Max concurrent requests must be greater than 0");
            _configuration.MaxConcurrentRequests = maxRequests;
            return this;
        }

        public CalrezoConfigurationBuilder WithRetryPolicy(Action<RetryPolicy> configureRetry)
        {
            // A null action leaves the retry settings as they are. Otherwise the action changes,
            // in place, the object that the configuration's RetryPolicy property returns.
            configureRetry?.Invoke(_configuration.RetryPolicy);
            return this;
        }

        public CalrezoConfigurationBuilder WithDefaultHeader(string name, string value)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // Uses the indexer, so setting the same name again replaces the earlier value. A null
            // value is stored as given.
            _configuration.DefaultHeaders[name] = value;
            return this;
        }

        public CalrezoConfigurationBuilder WithRequestLogging(
            Action<HttpRequestMessage> onBeforeRequest,
            Action<HttpResponseMessage> onAfterResponse)
        {
            // Either callback may be null, unlike the callbacks set by OnError and OnInitialized.
            _configuration.OnBeforeRequest = onBeforeRequest;
            _configuration.OnAfterResponse = onAfterResponse;
            return this;
        }

        public CalrezoConfigurationBuilder WithInitializationCallback(Action onInitialized)
        {
            // Sets the same property as OnInitialized, and whichever call comes last wins. This
            // one accepts null and can clear the callback.
            _configuration.OnInitialized = onInitialized;
            return this;
        }

        public CalrezoConfiguration Build() => _configuration;
    }
}
