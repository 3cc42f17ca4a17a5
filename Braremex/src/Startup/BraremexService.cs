/*
 * Windows service wrapper whose start runs the bootstrapper. If initialisation throws, the error
 * is logged and the service stops itself, so the exception never reaches the service controller.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Braremex.Common;

namespace Braremex.Startup
{
    /// <summary>
    /// Windows service shell; all startup work is done by BraremexBootstrapper.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class BraremexService : System.ServiceProcess.ServiceBase
    {
        private IContainer components;
        private readonly Log _log = Log.CreateFor<BraremexService>();

        public BraremexService()
        {
            InitializeComponent();

            _log.Debug("Starting application...");
        }

        protected override void OnStart(string[] args)
        {
            InitialiseBootstrapper();
        }

        /// <summary>
        /// Public so Program can run the same startup path when a debugger is attached and no
        /// service host exists.
        /// </summary>
        public void InitialiseBootstrapper()
        {
            try
            {
                BraremexBootstrapper.Initialise();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Failed to initialise service.");
                // Stopping here ends the service run instead of leaving it started in a
                // half-initialised state.
                Stop();
            }
        }

        protected override void OnStop()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// This name must match the name the service is installed under.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "PS Online";
        }
    }
}
