// Stand-in for ClickOnce's ApplicationDeployment: the activation URL is the program's first command-line argument.
using System;

namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        private Uri _activationUri;

        private ApplicationDeployment(Uri activationUri)
        {
            this._activationUri = activationUri;
        }

        public static bool IsNetworkDeployed
        {
            get { return CurrentDeployment != null; }
        }

        /// <summary>The deployment when the program was started with an absolute URL, else null.</summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                string[] args = Environment.GetCommandLineArgs();
                Uri uri;
                if (args.Length > 1 && Uri.TryCreate(args[1], UriKind.Absolute, out uri))
                {
                    return new ApplicationDeployment(uri);
                }
                return null;
            }
        }

        public Uri ActivationUri
        {
            get { return this._activationUri; }
        }
    }
}
