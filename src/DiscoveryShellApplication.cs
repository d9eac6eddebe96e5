/*
 * Runs the desktop shell on the Composite UI smart-client base, with Main installing global
 * exception handlers around Run. Startup order matters: AddBuilderStrategies only stores the
 * builder, and AddServices later relies on that stored builder to add the base strategies plus the
 * configuration strategy. After the shell form exists, AfterShellCreated records the logon,
 * ensures a user record, writes the policy cache, picks an application from the ClickOnce
 * activation query, configures the UI, downloads files and adds the dialog workspace, updating the
 * splash between steps. When the root work item starts running, the query parameters go to the
 * shell.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using System.IO;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Services;
using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.SmartClient.Library;
using Exceptions;
using ValidateUser;
using NORRATRA.Core;
using NORRATRA.Core.CABServices;
using NORRATRA.Shell.Strategies;
using System.Collections.Generic;
using System.Net;
using System.Collections.Specialized;
using System.Deployment.Application;
using System.Web;

namespace NORRATRA.Shell
{
    ///<summary>
    /// <para>
    /// This class defines the overall application.
    /// </para>
    /// </summary>
    public class DiscoveryShellApplication : SmartClientApplication<WorkItem, DiscoveryShellForm>
    {
        /// <summary>
        /// Set in AddBuilderStrategies and read in AddServices through AddConfigurationStrategy, so
        /// it must be assigned before AddServices runs.
        /// </summary>
        Builder _builder;
        /// <summary>
        /// Cleared by handleInvalidClickOnceURI; RootWorkItem_RunStarted forwards query parameters
        /// to the shell only while this is still true.
        /// </summary>
        bool _clickOnceURI_OK = true;
        ShellDialog _dialog;
        NORRATRAUtilities _util = NORRATRAUtilities.Instance();
        /// <summary>
        /// Logs the full message and stack trace, including every inner exception, as an error; the
        /// last log argument is true here, whereas the static HandleException passes false.
        /// </summary>
        public override void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            string exceptionString = ex != null ? BuildExceptionString(ex) : "An Exception has occured, unable to get details";
            this._util.log(ex.Source, exceptionString, NORRATRALogType.ERROR, true);
        }

        /// <summary>
        /// The base strategies are not added here; AddConfigurationStrategy adds them together with
        /// the custom strategy, so the builder has no strategies until AddServices runs.
        /// </summary>
        protected override void AddBuilderStrategies(Builder builder)
        {
            _builder = builder;
        }

        /// <summary>
        /// This method overrides the default implementation of AddServices to replace the module
        /// enumerator, progress manager and authentication services and to add the configuration
        /// strategy. All other services are initialized by the base classes version of AddServices.
        /// </summary>
        protected override void AddServices()
        {
            // The base registrations come first so the Remove calls below have default entries to
            // replace.
            base.AddServices();

            // Replace the Module Loader control with one that doesn't use profiles if the config says so
            if (!_util.ProfileCatalog)
            {
                // Removing before AddNew leaves only the replacement registered for
                // IModuleEnumerator; this swap happens only when ProfileCatalog is false.
                RootWorkItem.Services.Remove(typeof(IModuleEnumerator));
                RootWorkItem.Services.AddNew<NORRATRA.Core.CABServices.NORRATRAModuleEnumerator, IModuleEnumerator>();
            }

            // Replace the ProgressManager with our own
            RootWorkItem.Services.AddNew<NORRATRAJobProgressManagerService, ILSGJobProgressManagerService>();

            // Add usertokens
            RootWorkItem.Services.Remove(typeof(IAuthenticationService));
            // The default authentication service is removed first so AuthenticateUser becomes the
            // sole IAuthenticationService.
            RootWorkItem.Services.AddNew<AuthenticateUser, IAuthenticationService>();

            // Add our configuration strategy
            AddConfigurationStrategy(_builder);
        }

        /// <summary>
        /// This method overrides the default implementation of AfterShellCreated in which
        /// we try to log the user's logon.
        /// </summary>
        protected override void AfterShellCreated()
        {
            // The base call runs first so Shell exists before Splash and updateSplash are used.
            base.AfterShellCreated();

            // The splash runs on its own thread for the whole startup sequence and is stopped only
            // after the last step below.
            Thread splash = base.Shell.Splash();
            try
            {
                // A failure here does not stop startup; an info entry with the assembly name and
                // current user is logged instead.
                _util.RecordNORRATRALogon();
            }
            catch (Exception)
            {
                // could not record the logon... log the start instead
                this._util.log(
                    Assembly.GetExecutingAssembly().FullName,
                    "Starting NORRATRA:  " + this._util.getCurrentUser(),
                    NORRATRA.Core.NORRATRALogType.INFO,
                    true);
            }

            // ensure user has a record in the database for preferences
            NORRATRAUser user = _util.GetUser();
            // A missing record is created and saved here so that configureApplication, which calls
            // GetUser and then AddApplication on the result, finds a user.
            if (user == null)
            {
                user = new NORRATRAUser();
                user.LogonID = _util.getCurrentUser();

                _util.saveUser(user, _util.getCurrentUser());
            }

            // download wse policy cache
            this.Shell.updateSplash("Downloading WSE policy cache.");
            // Runs before the application and plugin steps, overwriting wse3policyCache.config in
            // the base directory each time.
            downloadWSEPolicyCache();

            this.Shell.updateSplash("Configuring application.");
            // Null when there is no activation query or no application name matches; configureUI
            // then receives null.
            NORRATRAApplication selectedApp = configureApplication();

            this.Shell.updateSplash("Configuring user interface.");
            configureUI(selectedApp);

            this.Shell.updateSplash("Downloading plugins.");
            downloadPlugins();

            // Setup the ShellDialog & Workspace used by the Dialog managers, and HomeMenu
            setupShellDialog();

            // Setup a handler for run started event
            RootWorkItem.RunStarted += new EventHandler(RootWorkItem_RunStarted);

            // Ends the splash thread once every startup step above has finished.
            splash.Abort();
        }

        /// <summary>
        /// The builder passed in is the same object stored in _builder; base strategies are added
        /// first, and the custom strategy is then appended to the Initialization stage.
        /// </summary>
        private void AddConfigurationStrategy(Builder builder)
        {
            base.AddBuilderStrategies(builder);
            this._builder.Strategies.AddNew<NORRATRAConfigurationStrategy>(BuilderStage.Initialization);

        }

        private NORRATRAApplication configureApplication()
        {
            // A null collection means no ClickOnce activation data, so nothing is selected and the
            // user record is left unchanged.
            NameValueCollection nv = GetQueryStringParameters();
            if (nv == null) { return null; }

            // For an activation query of "?APPLICATION=Sales" this yields "Sales"; an absent key
            // yields null.
            String query = nv["APPLICATION"];

            NORRATRAApplication[] available = _util.getApplications();
            NORRATRAPlugin[] plugins = _util.getPlugins();

            NORRATRAApplication selectedApp = null;

            // The first application whose Name matches exactly (case-sensitive) wins; with no
            // match selectedApp stays null.
            foreach (NORRATRAApplication testApp in available)
            {
                if (testApp.Name == query)
                {
                    selectedApp = testApp;
                    break;
                }
            }

            // check for null which will occur if a user is assigned with no applications
            if (selectedApp != null)
            {
                NORRATRAUser user = this._util.GetUser();
                // The chosen application is added to the current user and saved immediately,
                // before the UI is configured with it.
                user.AddApplication(selectedApp);
                this._util.saveUser(user, _util.getCurrentUser());
            }

            return selectedApp;
        }

        private void configureUI(NORRATRAApplication selectedApp)
        {
            base.Shell.ConfigureUI(selectedApp);
        }


        /// <summary>
        /// Download the NORRATRAFiles which make up plugins only if they don't exist.
        /// </summary>
        private void downloadPlugins()
        {
            // note that these do not have to be plugins as, from this perspective,
            // we don't really care about what the contents are, just that they are
            // deployed to this machine
            WebClient downloader = new WebClient();
            // The file list is fetched for the current user even when Download is false, in which
            // case nothing is written.
            NORRATRAFile[] files = _util.getFilesToDownload(_util.getCurrentUser());

            if (this._util.Download)
            {
                foreach (NORRATRAFile file in files)
                {
                    string filename = file.FileName;
                    int fileId = file.Id;
                    string pluginVersion = file.Version;
                    // An empty version means any existing copy is kept only if version checks
                    // cannot run; a malformed version string throws from the Version constructor
                    // and ends downloadPlugins.
                    Version neededVersion = string.IsNullOrEmpty(pluginVersion) ? null : new Version(pluginVersion);
                    Version existingVersion = null;

                    string webFile = _util.getFileDownloadURL(fileId);
                    string localFile = AppDomain.CurrentDomain.BaseDirectory + filename;

                    bool download = true;
                    if (System.IO.File.Exists(localFile))
                    {
                        if (localFile.EndsWith(".dll"))
                        {
                            // Null when the file is not a readable assembly, which leaves download
                            // true so the file is replaced.
                            existingVersion = getAssemblyVersion(localFile);
                            if ((neededVersion != null) && (existingVersion != null))
                            {
                                download = (existingVersion.CompareTo(neededVersion) < 0);
                            }
                        }
                        // The stale copy is deleted before DownloadFile writes the new one at the
                        // same path.
                        if (download) System.IO.File.Delete(localFile);
                    }
                    if (download)
                    {
                        this.Shell.updateSplash("Downloading " + filename);
                        // Synchronous download; a network or write failure is not caught here and
                        // propagates out of AfterShellCreated.
                        downloader.DownloadFile(webFile, localFile);
                    }
                }
            }
        }

        private void downloadWSEPolicyCache()
        {
            // grab release's wse3policyCache.config
            XmlNode releaseWSEPolicyCache = _util.getWSEPolicyCache();
            // The XML is written as text, replacing any previous cache file.
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "wse3policyCache.config", releaseWSEPolicyCache.OuterXml);
        }

        private Version getAssemblyVersion(string fullFileName)
        {
            Version version = null;
            try
            {
                // GetAssemblyName reads the version from the file's metadata and throws for files
                // that are not assemblies, which is mapped to null below.
                AssemblyName assemblyName = System.Reflection.AssemblyName.GetAssemblyName(fullFileName);
                version = assemblyName.Version;
            }
            catch (Exception)
            {
                return null;
            }
            return version;
        }


        /// <summary>
        /// if app URI is invalid, then copy the URI and a description of the error into the
        /// clipboard and notify the user that their URI was invalid
        /// </summary>
        private void handleInvalidClickOnceURI(NameValueCollection nv, string message)
        {
            // Clearing the flag stops later RunStarted handling from forwarding these parameters
            // again.
            _clickOnceURI_OK = false;

            // The query string is rebuilt from the pairs, so {A=1, B=2} gives "A=1&B=2"; this
            // needs at least one pair, which the caller guarantees by checking Count > 0.
            string query = nv.Keys[0] + "=" + nv[0];
            string details = "URI Arguments:" + Environment.NewLine;
            for (int i = 0; i < nv.Count; i++)
            {
                details = details + "[" + nv.Keys[i] + "] = " + nv[i] + Environment.NewLine;
                if (i > 0)
                {
                    query = query + "&" + nv.Keys[i] + "=" + nv[i];
                }
            }
            details = details + Environment.NewLine + "URI Argument string:" + Environment.NewLine + query + Environment.NewLine + Environment.NewLine;
            details = details + "Error Details:" + Environment.NewLine + message;
            // The clipboard needs an STA thread, which Main provides through STAThread.
            Clipboard.SetText(details);
            MessageBox.Show("The supplied ClickOnce URI is invalid.  The details of the error have been copied to the clipboard.  You can paste the details into an email when requesting support.  NORRATRA will continue to load, but the specified URI will be ignored.", "Invalid ClickOnce URI", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void setupShellDialog()
        {
            // Add the Dialog Workspace to the RootWorkItem
            _dialog = new ShellDialog();
            // Registering the workspace on the root work item makes it reachable by the dialog
            // managers and home menu.
            RootWorkItem.Workspaces.Add(_dialog.DialogWorkspace);
        }

        /// <summary>
        /// The query parameters are read again at run start and passed to the shell; any exception
        /// from the shell is reported through handleInvalidClickOnceURI rather than stopping the
        /// run.
        /// </summary>
        private void RootWorkItem_RunStarted(object sender, EventArgs e)
        {
            NameValueCollection nv = GetQueryStringParameters();
            if ((nv != null) && (nv.Count > 0) && (_clickOnceURI_OK))
            {
                try
                {
                    base.Shell.setQueryStringParams(nv);
                }
                catch (Exception ex)
                {
                    handleInvalidClickOnceURI(nv, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Application entry point. Sets up exception handling and runs the application.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // CatchException routes UI-thread exceptions to the ThreadException handler instead of
            // the default dialog; it must be set before any window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // Catch controller level thread exceptions
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // Catch non-thread exceptions that bypass Controller Level
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);


            // Each failure path calls EncryptDecrypt.ConfigEncrypt; authentication and
            // authorization failures show their message, login failures are silent, anything else
            // is logged, and the finally block always exits the application.
            try
            {
                new DiscoveryShellApplication().Run();
            }
            catch (AuthenticationException authexception)
            {
                EncryptDecrypt.ConfigEncrypt();
                MessageBox.Show(authexception.Message, "Authentication Failed");
            }
            catch (LoginException)
            {
                EncryptDecrypt.ConfigEncrypt();
            }
            catch (AuthorizationException authorizeexception)
            {
                EncryptDecrypt.ConfigEncrypt();
                MessageBox.Show(authorizeexception.Message, "Authorization Failed");
            }
            catch (Exception ex)
            {
                EncryptDecrypt.ConfigEncrypt();
                HandleException(ex);
            }
            finally
            {
                Application.Exit();
            }

        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception);
        }

        /// <summary>
        /// Builds the outer message and stack trace, then appends one " InnerException " section
        /// per level of the chain, so an exception with two nested causes yields three sections.
        /// </summary>
        private static string BuildExceptionString(Exception exception)
        {
            string details = string.Empty;
            details = details + exception.Message + Environment.NewLine + exception.StackTrace;

            while (exception.InnerException != null)
            {
                details += BuildInnerExceptionString(exception.InnerException);
                exception = exception.InnerException;
            }

            return details;
        }

        private static string BuildInnerExceptionString(Exception innerException)
        {
            string innerExceptionString = string.Empty;
            innerExceptionString += Environment.NewLine + " InnerException ";
            innerExceptionString += Environment.NewLine + innerException.Message + Environment.NewLine + innerException.StackTrace;
            return innerExceptionString;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            HandleException(exception);
        }

        private static NameValueCollection GetHARDCODEDQueryStringParameters()
        {
            return HttpUtility.ParseQueryString("APPLICATION=PE86183-Event Tester&EventTopic.Topic=topic://JustATest&EventTopic.Topic.ArgType=NORRATRA.Core.TestEventArgs, NORRATRA.Core&EventTopic.Topic.ArgProperty.S=hi&EventTopic.Topic.ArgProperty.I=10&EventTopic.Topic.ArgProperty.Arr=aa|bb|cc|dd|ee&EventTopic.Topic.ArgProperty.IntArr=1|2|3|4|5");
        }

        /// <summary>
        /// Returns null when deployment data, the activation URI or its query is missing, or when
        /// reading them throws; returns an empty collection when the app is not network-deployed,
        /// and the parsed query otherwise.
        /// </summary>
        private static NameValueCollection GetQueryStringParameters()
        {
            try
            {
                if ((ApplicationDeployment.CurrentDeployment == null) || 
                    (ApplicationDeployment.CurrentDeployment.ActivationUri == null) || 
                    (ApplicationDeployment.CurrentDeployment.ActivationUri.Query == null)) return null;

                NameValueCollection nv = new NameValueCollection();

                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    string query = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    nv = HttpUtility.ParseQueryString(query);
                }
                return nv;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Shared by the thread and domain handlers and Main's general catch; logs the built
        /// exception text as an error.
        /// </summary>
        private static void HandleException(Exception ex)
        {
            string exceptionString = ex != null ? BuildExceptionString(ex) : "An Exception has occured, unable to get details";
            NORRATRAUtilities.Instance().log(ex.Source, exceptionString, NORRATRA.Core.NORRATRALogType.ERROR, false);
        }

    }
}
