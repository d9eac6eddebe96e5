/*
 * Checks catalog and user handling in NORRATRAUtilities and the catalog model classes, plus group
 * authorization. Every test that touches the catalog file first calls TempCatalog, which copies
 * the template into a new GUID-named folder, so saves in one test cannot be seen by another. Tests
 * that check what was persisted build a second NORRATRAUtilities on the same path and read back
 * through it. The GetProperty and Authenticate tests use no catalog file at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Exceptions;
using NORRATRA.Core;
using ValidateUser;
using Xunit;

namespace NORRATRA.Tests
{
    public class CoreDataTests
    {
        /// <summary>
        /// The compiler fills here with the path of this source file, so the template is found
        /// relative to the test sources whatever the working directory is. File.Copy throws if the
        /// template is absent, failing the calling test before it starts.
        /// </summary>
        private static string TempCatalog([CallerFilePath] string here = "")
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "NORRATRA.xml");
            File.Copy(Path.Combine(Path.GetDirectoryName(here), "../stubs/host/NORRATRA.xml"), file);
            return file;
        }

        /// <summary>
        /// Builds a property with a one-byte Value so assertions can compare Value[0] as a number;
        /// Prop("Greeting", 2) gives Value { 2 }.
        /// </summary>
        private static NORRATRAProperty Prop(string name, byte value)
        {
            NORRATRAProperty p = new NORRATRAProperty();
            p.Name = name;
            p.Value = new byte[] { value };
            return p;
        }

        /// <summary>
        /// Plugin 5 has default Greeting 1; the user's override of the same name holds 2 and is
        /// tied to this plugin object through pp.Plugin.
        /// </summary>
        [Fact]
        public void GetProperty_UserOverrideOnlyWhenAllowed_ElseDefault()
        {
            NORRATRAPlugin plugin = new NORRATRAPlugin();
            plugin.Id = 5;
            plugin.Properties = new NORRATRAProperty[] { Prop("Greeting", 1) };
            NORRATRAUser user = new NORRATRAUser();
            NORRATRAPluginProperty pp = new NORRATRAPluginProperty();
            pp.Plugin = plugin;
            pp.Property = Prop("Greeting", 2);
#pragma warning disable 612
            // Before the override is added, the lookup falls back to the default 1 even with the
            // flag true.
            Assert.Equal(1, plugin.GetProperty("Greeting", user, true).Value[0]);
            user.AddPluginProperty(pp);
            Assert.Equal(2, plugin.GetProperty("Greeting", user, true).Value[0]);
            // With the flag false the default 1 comes back although the user now holds 2, and a
            // name the plugin does not define gives null.
            Assert.Equal(1, plugin.GetProperty("Greeting", user, false).Value[0]);
            Assert.Null(plugin.GetProperty("Other", user, true));
#pragma warning restore 612
        }

        /// <summary>
        /// The user reaches SamplePlugin.dll three ways: through the catalog's applications, as the
        /// private plugin sample, and as an extra file of other. The expected result lists each
        /// file once, sample's assembly before Other.dll, so two entries in all.
        /// </summary>
        [Fact]
        public void FilesToDownload_ApplicationAndPrivatePlugins_NoRepeats()
        {
            NORRATRAUtilities util = new NORRATRAUtilities(TempCatalog());
            NORRATRAPlugin sample = util.getPlugins()[0];
            NORRATRAPlugin other = new NORRATRAPlugin();
            other.Id = 9;
            other.AssemblyFile = new NORRATRAFile();
            other.AssemblyFile.Id = 7;
            other.AssemblyFile.FileName = "Other.dll";
            // Here other lists sample's assembly file as one of its own files, the repeat that
            // must collapse into one entry.
            other.Files = new NORRATRAFile[] { sample.AssemblyFile };
            NORRATRAUser user = new NORRATRAUser();
            user.LogonID = "someone";
            user.Applications = util.getApplications();
            user.Plugins = new NORRATRAPlugin[] { sample, other };
            util.saveUser(user, "someone");

            NORRATRAFile[] files = util.getFilesToDownload("someone");

            Assert.Equal(2, files.Length);
            Assert.Equal("SamplePlugin.dll", files[0].FileName);
            Assert.Equal("Other.dll", files[1].FileName);
        }

        /// <summary>
        /// The second export format of the template is expected to be the HTML one; it turns an
        /// export document into text naming the exported plugins, with a plugin: view heading per
        /// norratra-plugin element and that element's text.
        /// </summary>
        [Fact]
        public void Transform_ShippedHtmlFormat_ListsPluginViewAndContent()
        {
            NORRATRAUtilities util = new NORRATRAUtilities(TempCatalog());
            NORRATRAExportFormat html = util.getExportFormats()[1];
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<norratra-root xmlns='urn:life-science-grid/norratra'><norratra-plugin plugin='Sample' view='Greeting view'><g>Hello there</g></norratra-plugin></norratra-root>");

            // transform returns bytes, decoded as UTF-8 before the substring checks; the plugin
            // list comes from the catalog and the string list is left empty.
            string output = Encoding.UTF8.GetString(util.transform(doc, new List<NORRATRAPlugin>(util.getPlugins()), new List<string>(), html));

            Assert.Equal("html", html.FileExtension);
            Assert.Contains("Plugins: Sample", output);
            Assert.Contains("Sample: Greeting view", output);
            Assert.Contains("Hello there", output);
        }

        /// <summary>
        /// Saves user other, then the current user twice, the second time after adding the first
        /// application. The catalog must end with two users and other still first, so a second save
        /// of the same logon replaces its entry instead of adding one.
        /// </summary>
        [Fact]
        public void SaveUser_ReadBackWithOtherUserKept()
        {
            string file = TempCatalog();
            NORRATRAUtilities util = new NORRATRAUtilities(file);
            NORRATRAUser other = new NORRATRAUser();
            other.LogonID = "other";
            util.saveUser(other, "other");
            NORRATRAUser me = new NORRATRAUser();
            me.LogonID = util.getCurrentUser();
            util.saveUser(me, me.LogonID);
            me.AddApplication(util.getApplications()[0]);
            util.saveUser(me, me.LogonID);

            // A fresh instance on the same file reads the current user back, showing the
            // application and its plugins' assembly file reached disk. The raw XmlSerializer read
            // checks the file's layout without going through NORRATRAUtilities.
            NORRATRAUser readBack = new NORRATRAUtilities(file).GetUser();
            NORRATRACatalog catalog;
            using (FileStream fs = File.OpenRead(file))
            {
                catalog = (NORRATRACatalog)new XmlSerializer(typeof(NORRATRACatalog)).Deserialize(fs);
            }

            Assert.Equal("SamplePlugin.dll", readBack.Applications[0].Plugins[0].AssemblyFile.FileName);
            Assert.Equal(2, catalog.Users.Length);
            Assert.Equal("other", catalog.Users[0].LogonID);
        }

        /// <summary>
        /// A new catalog has no entry for the current user, so recording a logon is expected to
        /// throw LoginException; once the user is saved, one call must leave Logons at 1 when a new
        /// instance reads the file.
        /// </summary>
        [Fact]
        public void RecordLogon_ThrowsWithoutRecord_CountsWithOne()
        {
            string file = TempCatalog();
            NORRATRAUtilities util = new NORRATRAUtilities(file);
            Assert.Throws<LoginException>(new Action(util.RecordNORRATRALogon));

            NORRATRAUser me = new NORRATRAUser();
            me.LogonID = util.getCurrentUser();
            util.saveUser(me, me.LogonID);
            util.RecordNORRATRALogon();

            Assert.Equal(1, new NORRATRAUtilities(file).GetUser().Logons);
        }

        /// <summary>
        /// The group name is chosen so that the current Windows identity cannot belong to it;
        /// Authenticate is expected to refuse with AuthorizationException rather than return.
        /// </summary>
        [Fact]
        public void Authenticate_GroupUserIsNotIn_Refused()
        {
            Assert.Throws<AuthorizationException>(new Action(Refused));
        }

        /// <summary>
        /// Wrapped in a method so it can be handed to Assert.Throws as an Action; the call's result
        /// is not needed.
        /// </summary>
        private static void Refused()
        {
            AuthenticateUser.Authenticate(WindowsIdentity.GetCurrent(), "norratra-no-such-group");
        }
    }
}
