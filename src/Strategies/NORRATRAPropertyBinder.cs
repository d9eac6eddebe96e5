using System;
using System.Runtime.Serialization;

namespace NORRATRA.Shell.Strategies
{
    /// <summary>
    /// Lets a stored configurable property value deserialize only into types that the property can hold.
    /// </summary>
    public class NORRATRAPropertyBinder : SerializationBinder
    {
        private Type _propertyType;

        public NORRATRAPropertyBinder(Type propertyType)
        {
            this._propertyType = propertyType;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type t = Type.GetType(typeName + ", " + assemblyName);
            if (t != null && (this._propertyType.IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum))
            {
                return t;
            }
            throw new SerializationException("Type " + typeName + " is not allowed for a value of type " + this._propertyType.FullName + ".");
        }
    }
}
