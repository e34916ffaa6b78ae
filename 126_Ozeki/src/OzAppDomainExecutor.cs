/*
 * Starts a worker in a separate application domain. RunInNewthreadAndAppDomain builds a child
 * domain and creates an instance of this class inside it through a marshal-by-reference proxy. It
 * then starts RunLoop on a new thread through that proxy, so the loop's calls run in the child
 * domain. The other instance methods report which domain they run in.
 */
using System;
using System.Threading;

namespace Ozeki
{
    class OzAppDomainExecutor : MarshalByRefObject
    {
        public AppDomain GetProxyAppDomain()
        {
            return AppDomain.CurrentDomain;
        }

        public void SayHello()
        {
            Console.WriteLine("MarshalProxy in AD: {0}",
               AppDomain.CurrentDomain.FriendlyName);
        }

        public void RunLoop()
        {
            try
            {
                // The loop has no exit condition, so only an exception thrown into the thread ends
                // it; the handler then prints the exception and waits 200 ms.
                while (true)
                {
                    Console.WriteLine("RunLoop {0} in {1}", DateTime.Now.ToLongTimeString(), AppDomain.CurrentDomain.FriendlyName);
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("You killed me! {0}", ex);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Incremented after each use, so successive domains are named "Child AD 1", "Child AD 2"
        /// and so on.
        /// </summary>
        static int creationCount = 1;

        public static OzAppDomainExecutor RunInNewthreadAndAppDomain()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationName = "Child AD";
            setup.ShadowCopyFiles = "false";
            setup.ApplicationBase = Environment.CurrentDirectory;

            // the following line is to enable the creation of seperate appdomains for multiple usage of this class in runtime
            AppDomain domain = AppDomain.CreateDomain("Child AD " + creationCount++.ToString(), null, setup, new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted));
            OzAppDomainExecutor proxy = (OzAppDomainExecutor)domain.CreateInstanceAndUnwrap(
               typeof(OzAppDomainExecutor).Assembly.FullName,
               typeof(OzAppDomainExecutor).FullName,
               false,
               System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public,
               null,
               new Object[] {},
               null,
               null);

            Thread t = new Thread(proxy.RunLoop);
            t.Name = "OzAppDomainExecutor RunLoop";
            // A foreground thread keeps the process alive while RunLoop runs.
            t.IsBackground = false;
            t.Start();

            return proxy;
        }

        public OzAppDomainExecutor()
        {
        }
    }
}
