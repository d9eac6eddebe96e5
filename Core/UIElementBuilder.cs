/*
 * Turns the config section into menu items. GetSection goes through UIElementsSectionHandler,
 * which hands back the section's raw XML. Each "add" element gives a ToolStripMenuItem labelled by
 * its "label" attribute and placed in the UI extension site named by "site". Each item gets its
 * own command object holding the work item and the "topic" name, and a click fires that event
 * topic globally. The site is looked up while loading, but the topic is looked up only when the
 * item is clicked.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;

namespace NORRATRA.Core
{
    /// <summary>Adds the menu items of the config section "NORRATRA.UIElements" to the UI extension sites.</summary>
    public static class UIElementBuilder
    {
        public const string SECTION = "NORRATRA.UIElements";

        public static void LoadFromConfig(WorkItem workItem)
        {
            // The cast holds because the section handler returns the XmlNode itself; a missing
            // section yields null, which the overload below ignores.
            LoadFromConfig(workItem, (XmlNode)ConfigurationManager.GetSection(SECTION));
        }

        /// <summary>
        /// Takes the XML directly, so the same logic runs without reading the config file.
        /// </summary>
        internal static void LoadFromConfig(WorkItem workItem, XmlNode section)
        {
            if (section == null)
                return;

            // Only direct children named "add" are used; any other child element is skipped.
            foreach (XmlElement add in section.SelectNodes("add"))
            {
                // GetAttribute returns an empty string for a missing attribute, so an entry
                // without "label" gives an item with no text.
                ToolStripMenuItem item = new ToolStripMenuItem(add.GetAttribute("label"));
                // One command per entry keeps each item's topic separate; the delegate keeps the
                // command alive as long as the item.
                item.Click += new EventHandler(new UIElementCommand(workItem, add.GetAttribute("topic")).OnClick);
                workItem.UIExtensionSites[add.GetAttribute("site")].Add(item);
            }
        }

        private class UIElementCommand
        {
            private WorkItem _workItem;
            private string _topic;

            public UIElementCommand(WorkItem workItem, string topic)
            {
                this._workItem = workItem;
                this._topic = topic;
            }

            public void OnClick(object sender, EventArgs e)
            {
                // The menu item is passed as sender, and a fresh, empty DictionaryEventArgs is
                // created on every click.
                this._workItem.EventTopics[this._topic].Fire(sender, new DictionaryEventArgs(), this._workItem, PublicationScope.Global);
            }
        }
    }

    /// <summary>Config section handler that returns the section's XML.</summary>
    public class UIElementsSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// Returns the node unchanged so LoadFromConfig can cast the result of GetSection straight
        /// to XmlNode.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}
