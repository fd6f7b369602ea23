namespace Brarenix.Musketeer.Shared.RILShared
{
    /// <summary>
    /// The launcher's log and event log texts. Format strings take exactly the arguments their
    /// callers pass.
    /// </summary>
    public static class ASCIIConstants
    {
        public const string COLON = ": ";

        public const string DefaultServiceSetup = "MusketeerService";

        public const string DefaultUnmanaged = "Out Of Memory !!!";

        /// <summary>{0}: whether the runtime is terminating.</summary>
        public const string DefaultEnvronmentTerminate = "UnhandledException - IsTerminating:{0}";

        /// <summary>{0}: source, {1}: message, {2}: a new line, {3}: the exception.</summary>
        public const string DefaultServiceError = "{0}: {1} {2}{3}";

        public const string DefaultSVCStart = " initialized successfully";

        public const string DefaultServiceStarted = "initialized successfully";

        public const string DefaultSVCStop = " is stopping...";

        /// <summary>{0}: service name, {1}: whether the server has not yet acknowledged the stop.</summary>
        public const string DefaultServiceStop = "{0} stopped successfully (Timeout:{1})";

        /// <summary>{0}: whether the server has not yet acknowledged the stop.</summary>
        public const string DefaultServiceStopped = "stopped successfully (Timeout:{0})";

        public const string DefaultServiceStopError = "failed to stop";

        public const string DefaultMainStart = " is starting...";

        public const string DefaultMainStop = " server stopped";

        public const string DefaultMainSuccess = "server stopped successfully";

        public const string DefaultMainError = "failed to run the server";
    }

    public static class MessageConstants
    {
        public const string DefaultViolation = "An error occurred whilst reporting an error";
    }
}
