using System;
using System.Diagnostics;
using System.IO;
using NortaRix.WinForm;

namespace NortaRix
{
    /// <summary>
    /// The program's application context: one instance per user, its modules from NortaRixModule,
    /// its logs in the application-data folder.
    /// </summary>
    public class NortaRixApplicationContext : WinFormApplicationContext
    {
        private AppLogger logger;

        public override Type StartupModuleType => typeof(NortaRixModule);

        public override string AppDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "nortarix");

        public override string MutexName => "NortaRix.nortarix";

        public override bool SingleProcess => true;

        public override LoggerInterface LoggerInterface => logger ?? (logger = new AppLogger());

        protected override void ExistProcessHandler(Process p)
        {
        }

        public override void PreInitialization(Action preLoadAction)
        {
            preLoadAction?.Invoke();
        }
    }
}
