// Stand-in for the composite-UI framework's service, configuration and smart-part interfaces and its DeckWorkspace.
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.Configuration;

namespace Microsoft.Practices.CompositeUI.Services
{
    public interface IModuleEnumerator
    {
        IModuleInfo[] EnumerateModules();
    }

    public interface IAuthenticationService
    {
        void Authenticate();
    }

    public interface IWorkItemTypeCatalogService
    {
    }

    /// <summary>The defaults that an application replaces: no modules, no sign-in, an empty catalog.</summary>
    internal class DefaultServices : IModuleEnumerator, IAuthenticationService, IWorkItemTypeCatalogService
    {
        public IModuleInfo[] EnumerateModules()
        {
            return new IModuleInfo[0];
        }

        public void Authenticate()
        {
        }
    }
}

namespace Microsoft.Practices.CompositeUI.Configuration
{
    public interface IModuleInfo
    {
        string AssemblyFile { get; }
    }
}

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    public interface ISmartPartInfoProvider
    {
    }

    public interface IWorkspace
    {
        void Show(object smartPart);

        void Hide(object smartPart);
    }
}

namespace Microsoft.Practices.CompositeUI.WinForms
{
    /// <summary>Shows its smart parts one over the other; the last shown is on top.</summary>
    public class DeckWorkspace : Control, Microsoft.Practices.CompositeUI.SmartParts.IWorkspace
    {
        public void Show(object smartPart)
        {
            Control control = (Control)smartPart;
            if (!this.Controls.Contains(control))
            {
                control.Dock = DockStyle.Fill;
                this.Controls.Add(control);
            }
            control.Visible = true;
            control.BringToFront();
        }

        public void Hide(object smartPart)
        {
            ((Control)smartPart).Visible = false;
        }
    }
}
