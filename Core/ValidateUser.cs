using System;
using System.Configuration;
using System.Security.Principal;
using Exceptions;
using Microsoft.Practices.CompositeUI.Services;

namespace ValidateUser
{
    /// <summary>Checks the logged-on OS user and, when appSetting NORRATRAUsers names one, their group.</summary>
    public class AuthenticateUser : IAuthenticationService
    {
        public void Authenticate()
        {
            Authenticate(WindowsIdentity.GetCurrent(), ConfigurationManager.AppSettings["NORRATRAUsers"]);
        }

        internal static void Authenticate(WindowsIdentity identity, string group)
        {
            if (identity == null || !identity.IsAuthenticated)
            {
                throw new AuthenticationException("The logged-on user is not authenticated.");
            }
            if (!string.IsNullOrEmpty(group) && !new WindowsPrincipal(identity).IsInRole(group))
            {
                throw new AuthorizationException("The user " + identity.Name + " is not a member of " + group + ".");
            }
        }
    }

    /// <summary>Protection of the program's configuration.</summary>
    public static class EncryptDecrypt
    {
        /// <summary>Protects the config's own connectionStrings with the RSA provider unless done already.</summary>
        public static void ConfigEncrypt()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConnectionStringsSection section = config.ConnectionStrings;
            int count = 0;
            foreach (ConnectionStringSettings cs in section.ConnectionStrings)
            {
                // entries inherited from machine.config are not present in this file
                if (cs.ElementInformation.IsPresent)
                {
                    count++;
                }
            }
            if (count > 0 && !section.SectionInformation.IsProtected)
            {
                section.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider");
                config.Save();
            }
        }
    }
}
