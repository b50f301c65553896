// Stand-in for the host (Windows Runtime): Windows.Foundation, its metadata attributes and the
// Task bridge. Plain attributes and the members the app calls, nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Windows.Foundation
{
    public interface IStringable
    {
        string ToString();
    }

    public interface IAsyncAction
    {
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        internal TaskAsyncAction(Task task) => Task = task;
        internal Task Task { get; }
    }
}

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }

    /// <summary>Values kept in a JSON file: read on each get, written on each set, so another process sees them.</summary>
    public sealed class PropertySet
    {
        private readonly string _path;

        internal PropertySet(string path) => _path = path;

        public object this[string key]
        {
            get => Load().TryGetValue(key, out var value) ? value : null;
            set
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(_path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public bool ContainsKey(string key) => Load().ContainsKey(key);

        /// <summary>
        /// Values come back as Json.NET reads them, so a stored int returns as long and a nested
        /// object as JObject. Windows returns the stored value's own type.
        /// </summary>
        private Dictionary<string, object> Load() =>
            File.Exists(_path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_path)) : new Dictionary<string, object>();
    }
}

namespace Windows.Foundation.Metadata
{
    public enum MarshalingType { None, Agile, Standard, InvalidMarshaling }
    public enum ThreadingModel { STA, MTA, Both, InvalidThreading }
    public enum DeprecationType { Deprecate, Remove }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class AllowForWebAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class VersionAttribute : Attribute
    {
        public VersionAttribute(uint version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(uint version) { }
        public ActivatableAttribute(Type type, uint version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StaticAttribute : Attribute
    {
        public StaticAttribute(Type type, uint version) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class MarshalingBehaviorAttribute : Attribute
    {
        public MarshalingBehaviorAttribute(MarshalingType behavior) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ThreadingAttribute : Attribute
    {
        public ThreadingAttribute(ThreadingModel model) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GuidAttribute : Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) { }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExclusiveToAttribute : Attribute
    {
        public ExclusiveToAttribute(Type typeName) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class DeprecatedAttribute : Attribute
    {
        public DeprecatedAttribute(string message, DeprecationType type, uint version) { }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static global::Windows.Foundation.IAsyncAction AsAsyncAction(this Task source) => new global::Windows.Foundation.TaskAsyncAction(source);

        /// <summary>
        /// This is a cast, so only an IAsyncAction made by AsAsyncAction works and any other throws
        /// InvalidCastException. The Windows AsTask accepts any IAsyncAction.
        /// </summary>
        public static Task AsTask(this global::Windows.Foundation.IAsyncAction source) => ((global::Windows.Foundation.TaskAsyncAction)source).Task;
    }
}
