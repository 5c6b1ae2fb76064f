/*
 * Sends WPF data-binding warnings to the console and to a listener that breaks into an attached
 * debugger, and shows unhandled dispatcher exceptions in a warning box instead of ending the app.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace Kit_Studio_2018
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("An unhandled exception just occurred:\n\n" + e.Exception.Message, "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Marking the exception handled keeps the application running after the message box
            // closes.
            e.Handled = true;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            // Re-reads the trace source settings before listeners are attached.
            System.Diagnostics.PresentationTraceSources.Refresh();
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Listeners.Add(new ConsoleTraceListener());
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Listeners.Add(new DebugTraceListener());
            // Only warnings and errors, such as failed bindings, reach the listeners.
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Switch.Level = System.Diagnostics.SourceLevels.Warning;

            base.OnStartup(e);
        }
    }


    public class DebugTraceListener : TraceListener
    {
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            if (Debugger.IsAttached)
            {
                // Each binding warning line pauses execution, but only while a debugger is
                // attached.
                Debugger.Break();
            }
        }
    }
}
