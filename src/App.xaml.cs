/*
 * Sets up the application object. It hooks the global unhandled-exception handler, loads the XAML
 * resources and creates the root frame without showing it, so the splash screen stays up until the
 * first navigation completes and the frame becomes RootVisual. Quit ends the app by throwing a
 * private exception type, which the unhandled-exception handler recognises and lets pass without
 * breaking into the debugger.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;

namespace CyreZo
{
    /// <summary>
    /// Provides application-specific behavior to the app.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Guards InitializePhoneApplication so the frame and its handlers are created only once,
        /// even if it is called again.
        /// </summary>
        private bool phoneApplicationInitialized = false;
        /// <summary>
        /// Never returns normally. Nothing here catches the exception, so it reaches
        /// Application_UnhandledException and, left unhandled, ends the app.
        /// </summary>
        public static void Quit()
        {
            throw new QuitException();
        }

        /// <summary>
        /// Constructor for the app object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Loads App.xaml, which registers the PhoneApplicationService lifecycle handlers
            // declared there.
            InitializeComponent();

            InitializePhoneApplication();
        }

        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // This code will not execute when the application is deactivated
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // This code will not execute when the application is closing
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // A Quit request returns here without setting e.Handled, so the runtime still treats
            // the exception as unhandled and ends the app, with no debugger break in the way.
            if (e.ExceptionObject is QuitException)
            {
                return;
            }

            // Other exceptions only break into an attached debugger. e.Handled is never set, so
            // they also end the app.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }


        /// <summary>
        /// Private, so only Quit can raise it; this lets the handler tell a deliberate exit from a
        /// real failure.
        /// </summary>
        private class QuitException : Exception
        {
            public QuitException()
                : base()
            {
            }
        }

        /// <summary>
        /// Initializes the root frame.
        /// </summary>
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The first Navigated event finishes startup by making the frame visible. The handler
            // then removes itself, so later navigations skip it.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
