/*
 * Each test class derives from this base. xUnit creates one instance per test, so each test gets
 * its own freshly seeded server, and Dispose stops it. Parallel runs are disabled because the
 * default web proxy and FarmManager.ServerSeeds are process-wide state that concurrent tests would
 * overwrite.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Calnorex.Xiaonei.API;
using Calnorex.Xiaonei.API.Farm;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calnorex.Tests
{
    /// <summary>
    /// Starts a fresh stand-in with the sample data for each test and points the library's
    /// requests at it through the default proxy.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        readonly WebApplication server;

        protected StandInTest()
        {
            server = StandIn.Server.Start(0, Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
            // Sends the library's requests through the server's first bound URL.
            WebRequest.DefaultWebProxy = new WebProxy(server.Urls.First());
            // Clears seeds cached statically by an earlier test's server.
            FarmManager.ServerSeeds = null;
        }

        public void Dispose()
        {
            server.StopAsync().Wait();
        }

        /// <summary>
        /// The defaults log in the account the other tests treat as the main one, id 200000001.
        /// </summary>
        protected static Account LogIn(string email = "zhangsan@example.com", string password = "zs123456")
        {
            Account account = new Account(email, password);
            account.Login();
            return account;
        }

        protected static void Wait(ManualResetEventSlim signal)
        {
            Assert.True(signal.Wait(10000), "timed out");
        }
    }
}
