using System;
using System.Reflection;

namespace Belvador
{
    public static class Extensions
    {
        /// <summary>
        /// Calls the public static method of the given name on the type, e.g. an application
        /// class's Create or UpdateSensorHeartBeat.
        /// </summary>
        public static object CallStaticMethod(this Type type, string methodName, object[] parameters)
        {
            if (type == null) throw new ArgumentNullException("type", "Application not found");
            MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (method == null) throw new MissingMethodException(type.Name, methodName);
            try
            {
                return method.Invoke(null, parameters);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// "0A1b" becomes { 0x0A, 0x1B }.
        /// </summary>
        public static byte[] StringToByteArray(this string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public static Version ToVersion(this string version)
        {
            return new Version(version);
        }
    }
}
