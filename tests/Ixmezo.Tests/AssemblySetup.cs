using System;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using Xunit;

// The phone runs one app at a time: tests share the isolated store and the service, so they run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixmezo.Tests
{
    internal static class AssemblySetup
    {
        /// <summary>
        /// Each run starts as a fresh install, with an empty isolated store. The tracker's host is fixed in its
        /// code: the proxy setting sends it to the local service; .NET reads the proxy once, so it is set when
        /// the test assembly loads, before any request.
        /// </summary>
        [ModuleInitializer]
        internal static void FreshInstall()
        {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://localhost:80");
            Environment.SetEnvironmentVariable("NO_PROXY", "localhost");
        }
    }
}
