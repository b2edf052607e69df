using System;
using System.Collections.Generic;
using System.Reflection;

namespace MekmTranslator
{
    /// <summary>
    /// Base of the classes whose texts are translated without a form of their own.
    /// </summary>
    public class TransObject
    {
        /// <summary>
        /// Set by a developer: under the debugger, the main form then collects every key of the
        /// program before it is shown, so that Save writes them all.
        /// </summary>
        public static bool PreTranslateAll = false;

        public static string Translate(string key, string text)
        {
            return MekmLanguages.Translate(key, text);
        }

        public static void PreTranslateEnum(Type enumType)
        {
            foreach (string name in Enum.GetNames(enumType))
            {
                Translate(enumType.Name + "." + name, name);
            }
        }

        /// <summary>
        /// Calls the static PreTranslate() of every TransObject type.
        /// </summary>
        public static void PreTranslateAllTransObjects()
        {
            foreach (Type type in AllTypes(typeof(TransObject)))
            {
                MethodInfo preTranslate = type.GetMethod("PreTranslate", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (preTranslate != null) preTranslate.Invoke(null, null);
            }
        }

        /// <summary>
        /// The non-abstract types of the loaded assemblies that derive from baseType.
        /// </summary>
        internal static List<Type> AllTypes(Type baseType)
        {
            List<Type> result = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && !type.IsAbstract && type.IsSubclassOf(baseType)) result.Add(type);
                }
            }
            return result;
        }
    }
}
