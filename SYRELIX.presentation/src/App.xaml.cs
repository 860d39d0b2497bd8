/*
 * Starts the application: it fixes the thread culture to en-US, allows only one running instance
 * by process name and hands startup to the Prism bootstrapper. An unhandled dispatcher exception
 * is shown in a message box, and then the application shuts down.
 */
namespace SYRELIX.presentation
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    ///   Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Implements the processing steps that relate to starting the application.
        /// </summary>
        /// <param name="e">Startup event arguments.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Only the current UI thread gets this culture. Threads created later keep the system
            // default unless it is set elsewhere.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-Us");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-Us");
          
            var thisprocessname = Process.GetCurrentProcess().ProcessName;
            // The count includes this process, so a second launch sees 2 and exits. Matching is by
            // name only, so an unrelated process with the same name also counts.
            if (Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1)
            {
                // Returning before base.OnStartup means the bootstrapper never runs for the
                // duplicate instance.
                Shutdown();
                return;
            }

            base.OnStartup(e);
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // InnerException is appended through string concatenation, so it adds its full
            // ToString text; a null inner exception adds nothing after the label.
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Message: " + e.Exception.Message);
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("InnerException: " + e.Exception.InnerException);
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append("StackTrace: " + e.Exception.StackTrace);
            MessageBox.Show(stringBuilder.ToString());   

            Shutdown();
        }
    }
}
