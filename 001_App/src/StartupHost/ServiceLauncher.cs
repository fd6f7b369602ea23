/*
 * The entry point validates a license, registers process-wide exception handlers, and then runs
 * the server either in the console or under ServiceBase.Run. Console mode is chosen when any
 * argument equals "CONSOLE". In an interactive session, or with a debugger attached, an empty
 * argument list becomes that single word. Unhandled exceptions and unobserved task exceptions
 * share one policy: an OutOfMemoryException ends the process through FailFast, and other
 * exceptions are written to the error log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using System.Threading.Tasks;

using App.Licensing;
using Brarenix.Musketeer.Server;
using Brarenix.Musketeer.Shared.RILShared;

using MusketeerServiceHost;

namespace StartupHost
{
    [LicenseProvider(typeof(LicenseKeyProvider))]
    static class ServiceLauncher
    {
        static ServiceLauncher()
        {
            // LicenseManager.Validate throws LicenseException when no valid license is granted.
            // Thrown from the static constructor, it surfaces as a TypeInitializationException on
            // first use of the class.
            System.ComponentModel.LicenseManager.Validate(typeof(ServiceLauncher));
        }
        private static void Main(string[] args)
        {
            System.ComponentModel.LicenseManager.Validate(typeof(ServiceLauncher));

            RegisterExceptionHandlers();

            // Example: running interactively with no arguments gives args = { "CONSOLE" } and
            // takes the console path. A non-interactive start with no arguments leaves args empty
            // and goes to ServiceBase.Run.
            if (Environment.UserInteractive || Debugger.IsAttached)
            {
                if (args.Length == 0)
                {
                    args = new string[] { "CONSOLE" };
                }
            }

            // If not a service then just console!
            if (args != null && args.Any( arg => arg == "CONSOLE" ))
            {
                // Service Sturtup in console mode
                ServerRoot.Main();
            }
            else
            {
                // Service Sturtup
                System.ServiceProcess.ServiceBase.Run(new MusketeerService());
            }
        }
        private static void HandleAggregateException( AggregateException exception )
        {
            // Flatten unwraps nested AggregateExceptions, so an OutOfMemoryException inside an
            // aggregate that is itself inside another aggregate is still found.
            var flattened = exception.Flatten();
            
            // Throw unmanaged exceptions
            var fatal = flattened.InnerExceptions.FirstOrDefault( inner => inner is OutOfMemoryException );
            if( fatal != null )
            {
                // FailFast ends the process at once without running finally blocks, so the Handle
                // call below runs only when no inner exception is an OutOfMemoryException.
                Environment.FailFast( ASCIIConstants.DefaultUnmanaged, fatal );
            }
            
            // Handle managed exceptions
            flattened.Handle( inner => { RILCommonDebug.ErrorLog(inner, false); return true; } );
        }

        private static void RegisterExceptionHandlers()
        {
            // Add the event handler for handling non-UI thread exceptions to the event. 
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // Add the event handler for handling unobserved task exceptions to the event. 
            TaskScheduler.UnobservedTaskException += ( sender, eventArgs ) => { try
            {
                // Managed exceptions
                HandleAggregateException( eventArgs.Exception );
                // Reached only if HandleAggregateException returned normally; if it threw, the
                // exception stays unobserved and the catch only logs.
                eventArgs.SetObserved();
            } catch( Exception ex ) { RILCommonDebug.ErrorLog(ex, false); } };
        }

        [System.Security.SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            try
            {
                // Check Un-Managed (runtime) application handling
                var exception = eventArgs.ExceptionObject as Exception;
                // ExceptionObject is typed as object, so a thrown value that is not an Exception
                // is ignored here.
                if (exception == null)
                    return;

                // Throw unmanaged exceptions
                if (exception is OutOfMemoryException)
                {
                    Environment.FailFast(ASCIIConstants.DefaultUnmanaged, exception);
                }

                // Handle managed exceptions (only if exception is an AggregateException type)
                if (exception is AggregateException)
                {
                    HandleAggregateException(exception as AggregateException);
                }
                else
                {
                    RILCommonDebug.DBG(string.Format(ASCIIConstants.DefaultEnvronmentTerminate, eventArgs.IsTerminating), false);
                    RILCommonDebug.ErrorLog(exception, true);
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the handler ends the process rather than letting a second
                // exception escape.
                Environment.FailFast(MessageConstants.DefaultViolation, ex);
            }
        } // UnhandledExceptionEventHandler
    }
}
