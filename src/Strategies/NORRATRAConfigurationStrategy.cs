/*
 * Fills configurable properties of objects as they pass through the builder, and is added to the
 * Initialization stage by the shell. For each public property of an existing object, the plugin
 * for the object's type is looked up; properties carrying NORRATRAConfigurablePropertyAttribute
 * then get their stored value, deserialized from bytes with BinaryFormatter using a
 * NORRATRAPropertyBinder for the property type. Building always continues down the base chain.
 */
using System;
using NORRATRA.Core;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.Practices.ObjectBuilder;

namespace NORRATRA.Shell.Strategies
{
    public class NORRATRAConfigurationStrategy : BuilderStrategy
    {
        NORRATRAUtilities _util;

        public NORRATRAConfigurationStrategy()
	        : base()
        {
            _util = NORRATRAUtilities.Instance();
        }



        public override object BuildUp(IBuilderContext context, Type t, object existing, string id)
        {
            // With no instance yet there is nothing to configure, so the request goes straight on.
            if (existing == null)
            {
                return base.BuildUp(context, t, existing, id);
            }

            Type existingType = existing.GetType();
            foreach (PropertyInfo pi in existingType.GetProperties())
            {
                SetConfig(context, existing, pi);

            }

            return base.BuildUp(context, t, existing, id);
        }

        private void SetConfig(IBuilderContext context, object obj, PropertyInfo pi)
        {
            // The lookup repeats for every property; types with no plugin are left untouched.
            NORRATRAPlugin plugin = _util.getPluginFromType(obj.GetType());
            if (plugin == null) { return; }
            foreach (NORRATRAConfigurablePropertyAttribute cAttrib in pi.GetCustomAttributes(typeof(NORRATRAConfigurablePropertyAttribute), true))
            {
                // The attribute's UserOverridable flag decides whether the current user's value
                // may be used; a missing value skips the property.
                NORRATRAProperty pp = plugin.GetProperty(pi.Name, _util.GetUser(), cAttrib.UserOverridable);
                if (pp == null)
                {
                    continue;
                }
                BinaryFormatter b = new BinaryFormatter();
                b.Binder = new NORRATRAPropertyBinder(pi.PropertyType);
                MemoryStream m = new MemoryStream(pp.Value);

                try
                {
                    object o = b.Deserialize(m);
                    // The stream is closed even when deserialization or SetValue throws; the
                    // exception still propagates out of BuildUp.
                    pi.SetValue(obj, o, null);
                }
                finally
                {
                    m.Close();
                }
            }
        }
    }
}
