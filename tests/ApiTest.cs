using System;
using BrireRen.Talvovio.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Base of the tests that reach the native library: the API is initialised around each test,
    /// as an application does it.
    /// </summary>
    public abstract class ApiTest : IDisposable
    {
        protected ApiTest()
        {
            ContextFactory.Instance.Init(new ContextFactoryProperties());
        }

        public virtual void Dispose()
        {
            ContextFactory.Instance.Cleanup();
        }
    }
}
