using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>The program's map from interfaces to the classes that implement them.</summary>
    public static class GpTypes
    {
        private static readonly Dictionary<Type, Type> _Types = new Dictionary<Type, Type>();

        public static void Add(Type key, Type implementation)
        {
            lock (_Types) _Types[key] = implementation;
        }

        public static Type Get(Type key)
        {
            lock (_Types)
            {
                Type t;
                if (!_Types.TryGetValue(key, out t)) throw new InvalidOperationException("No type is registered for " + key.FullName);
                return t;
            }
        }
    }

    /// <summary>
    /// Whose call it is: a command creating an object through SdFactory, or a part of the user
    /// interface reading its texts (App.OpenDbLang).
    /// </summary>
    public enum TranslationContext { Cmd, Ui, local, slave, PermName, FrameworkTranslation }

    /// <summary>Creates the registered class of an interface.</summary>
    public static class SdFactory
    {
        public static T Create<T>()
        {
            return (T)Activator.CreateInstance(GpTypes.Get(typeof(T)));
        }

        public static T CreateArgs<T>(TranslationContext context, params object[] args)
        {
            return (T)Activator.CreateInstance(GpTypes.Get(typeof(T)), args);
        }
    }

    /// <summary>
    /// A platform's registrations: the types needed at once, then those of the background start.
    /// </summary>
    public abstract class RegisterTypes
    {
        protected abstract IDictionary<Type, Type> InitalInitTypes { get; }

        protected abstract IDictionary<Type, Type> BackgroundInitTypes { get; }

        public void Register()
        {
            foreach (var pair in InitalInitTypes) GpTypes.Add(pair.Key, pair.Value);
            foreach (var pair in BackgroundInitTypes) GpTypes.Add(pair.Key, pair.Value);
        }
    }
}

namespace Alvovio.Help.Startup
{
    /// <summary>The start of a platform: it sets the run's properties, then finishes in the background.</summary>
    public interface IStartupForOs
    {
        void RegisterBrileRoProperties();
        void BackgroundInit();
    }

}

namespace Alvovio.Help.DC.Startup
{
    using Alvovio.Diag.Framework;

    /// <summary>The part of a platform's start that every platform shares.</summary>
    public abstract class StartupForOs
    {
        /// <summary>Makes a new private temp folder for this run.</summary>
        public virtual void RegisterBrileRoProperties()
        {
            BrileRoProperties.Current.PrivateTempDir = null;
        }
    }
}
