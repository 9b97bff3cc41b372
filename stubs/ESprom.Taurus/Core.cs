// Stand-in for the Taurus host platform (namespace ESprom.Taurus): only the members the driver calls.
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace ESprom.Taurus
{
    /// <summary>Marks a part that the workstation loads.</summary>
    public interface IApplicationExtension
    {
    }

    public interface IAsyncLoadable
    {
        Task LoadAsync(IProgressObserver progress, CancellationToken token);
    }

    public interface IProgressObserver
    {
        void Notify(string message);
        void Notify(double progress);
        void Notify(string message, double progress);
        void FinalNotify();
    }

    /// <summary>Hands each message and progress value, as text, to a delegate.</summary>
    public class DelegateProgressObserver : IProgressObserver
    {
        private readonly Action<string> _action;

        public DelegateProgressObserver(Action<string> action)
        {
            _action = action;
        }

        public void Notify(string message) => _action(message);
        public void Notify(double progress) => _action(progress.ToString("P0"));
        public void Notify(string message, double progress) => _action($"{message} {progress:P0}");
        public void FinalNotify() => Notify(1.0);
    }

    /// <summary>Reports its own progress as a share (ratio) of its parent's.</summary>
    public class NestedProgressObserver : IProgressObserver
    {
        private readonly IProgressObserver _parent;
        private readonly double _ratio;

        public NestedProgressObserver(IProgressObserver parent, double ratio)
        {
            _parent = parent;
            _ratio = ratio;
        }

        public void Notify(string message) => _parent.Notify(message);
        public void Notify(double progress) => _parent.Notify(progress * _ratio);
        public void Notify(string message, double progress) => _parent.Notify(message, progress * _ratio);
        public void FinalNotify() => Notify(1.0);
    }

    public class TaurusException : Exception
    {
        public TaurusException(int code, string message) : base(message)
        {
        }

        public string Comments { get; set; }
    }

    public static class TaurusExceptionHelper
    {
        public static string PrepareLogMessage(Exception ex, string message) => $"{message}: {ex.Message}";
    }

    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// The host's scan for components marked in the calling assembly. The driver marks none, so
        /// this stand-in registers nothing.
        /// </summary>
        public static void RegisterAssemblyComponents(this ContainerBuilder builder)
        {
        }
    }
}

namespace ESprom.Taurus.Logging
{
    /// <summary>Prints each log line to the console.</summary>
    public static class Logger
    {
        public static void LogDebug(string source, string message) => Write("DEBUG", source, message);
        public static void LogInfo(string source, string message) => Write("INFO", source, message);
        public static void LogWarning(string source, string message) => Write("WARN", source, message);
        public static void LogError(string source, string message) => Write("ERROR", source, message);

        private static void Write(string level, string source, string message) =>
            Console.WriteLine($"[{level}] {source}: {message}");
    }
}

namespace ESprom.Taurus.Protocol
{
    public static class Proto
    {
        public static readonly Newtonsoft.Json.JsonSerializerSettings JsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings();
    }
}

namespace ESprom.Taurus.Settings
{
    using System.Collections.Generic;

    public class SplitScreenSettings
    {
        public int SecondsBeforeEvent { get; set; } = 5;
    }

    /// <summary>Keeps settings in memory; saving one calls its update handlers.</summary>
    public static class SettingFactory
    {
        private static readonly Dictionary<Type, object> Settings = new Dictionary<Type, object>();
        private static readonly Dictionary<Type, Action> Handlers = new Dictionary<Type, Action>();

        public static T Load<T>(bool shared) where T : new()
        {
            lock (Settings)
            {
                return Settings.TryGetValue(typeof(T), out var value) ? (T)value : new T();
            }
        }

        public static void Save<T>(T settings)
        {
            Action handler;
            lock (Settings)
            {
                Settings[typeof(T)] = settings;
                Handlers.TryGetValue(typeof(T), out handler);
            }
            handler?.Invoke();
        }

        public static void RegisterUpdateHandler<T>(Action handler)
        {
            lock (Settings)
            {
                Handlers.TryGetValue(typeof(T), out var current);
                Handlers[typeof(T)] = current + handler;
            }
        }

        public static void UnregisterUpdateHandler<T>(Action handler)
        {
            lock (Settings)
            {
                Handlers.TryGetValue(typeof(T), out var current);
                Handlers[typeof(T)] = current - handler;
            }
        }
    }
}
