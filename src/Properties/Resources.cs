/*
 * Gives typed access to the images in the "NORRATRA.Shell.Properties.Resources" resources of this
 * assembly. One ResourceManager is created on first use and kept for every later lookup. Culture,
 * when set, is passed to every lookup. Each bitmap property asks the manager again by name on
 * every call.
 */
namespace NORRATRA.Shell.Properties
{
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        /// <summary>
        /// Null until ResourceManager is first read; the getter creates it and keeps it.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null means the ResourceManager uses the current UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("NORRATRA.Shell.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // Affects every bitmap lookup made after this point.
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap host
        {
            get
            {
                // GetObject returns null when no resource has this name, so the property then
                // returns null.
                object obj = ResourceManager.GetObject("host", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap LightBulbOff
        {
            get
            {
                object obj = ResourceManager.GetObject("LightBulbOff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RedLightBulbOn
        {
            get
            {
                object obj = ResourceManager.GetObject("RedLightBulbOn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
