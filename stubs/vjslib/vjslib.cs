// Stand-in for the J# runtime library (vjslib), which no registry serves. It holds only the
// members that the decompiled console server (004) calls, each doing the work the runtime did.
using System;
using System.Globalization;
using System.Reflection;

namespace com.ms.vjsharp.cor
{
    /// <summary>
    /// Records the Java access flags of a type or member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class JavaFlagsAttribute : Attribute
    {
        /// <summary>
        /// The flags stay in the attribute's metadata, where reflection reads them.
        /// </summary>
        public JavaFlagsAttribute(int flags)
        {
        }
    }

    /// <summary>
    /// Records the checked exceptions a Java method declares.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class JavaThrownExceptionsAttribute : Attribute
    {
        /// <summary>
        /// The list stays in the attribute's metadata, where reflection reads it.
        /// </summary>
        public JavaThrownExceptionsAttribute(string exceptions)
        {
        }
    }
}

namespace com.ms.vjsharp.lang
{
    /// <summary>
    /// The members of java.lang.Object that J# classes call.
    /// </summary>
    public static class ObjectImpl
    {
        /// <summary>
        /// Java's Object.clone: refuses an object that is not cloneable (ICloneable here), else
        /// returns a shallow copy.
        /// </summary>
        public static object clone(object obj)
        {
            if (!(obj is ICloneable))
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "java.lang.CloneNotSupportedException: {0}", obj.GetType().FullName));
            }
            MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return memberwiseClone.Invoke(obj, null);
        }

        /// <summary>
        /// Java's Object.toString: the class name, '@' and the hash code in hex.
        /// </summary>
        public static string jloToString(object obj)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}@{1:x}", obj.GetType().FullName, obj.GetHashCode());
        }
    }
}

namespace com.ms.vjsharp.util
{
    /// <summary>
    /// Runtime helpers that J# entry points call.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Flushes the console's output once the program's main method has returned.
        /// </summary>
        public static void cleanupAfterMainReturns()
        {
            Console.Out.Flush();
        }
    }
}
