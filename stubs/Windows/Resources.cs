// Stand-in for the host (Windows Runtime): the app's string resources, read from the .resw files
// shipped beside the assemblies ({subtree folder}/{language}/{subtree name}.resw), and the memory
// limit, read from this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Windows.ApplicationModel.Resources.Core
{
    public sealed class ResourceManager
    {
        public static ResourceManager Current { get; } = new ResourceManager();

        public ResourceMap MainResourceMap { get; } = new ResourceMap(AppDomain.CurrentDomain.BaseDirectory, string.Empty);
    }

    public sealed class ResourceContext
    {
        public IReadOnlyList<string> Languages { get; set; } = new List<string>();
    }

    public sealed class ResourceCandidate
    {
        internal ResourceCandidate(string value) => ValueAsString = value;

        public string ValueAsString { get; }
    }

    public sealed class ResourceMap
    {
        private readonly string _folder;
        private readonly string _name;

        internal ResourceMap(string folder, string name)
        {
            _folder = folder;
            _name = name;
        }

        public ResourceMap GetSubtree(string reference) =>
            new ResourceMap(Path.Combine(_folder, Path.GetDirectoryName(reference)), Path.GetFileName(reference));

        /// <summary>
        /// The value in the first of the context's languages (or its neutral language) that holds the key, else empty;
        /// fails when no language holds the key.
        /// </summary>
        public ResourceCandidate GetValue(string resource, ResourceContext context)
        {
            var shipped = Directory.Exists(_folder) ? Directory.GetDirectories(_folder).Select(Path.GetFileName) : Enumerable.Empty<string>();
            if (!shipped.Any(language => Find(language, resource) != null))
            {
                throw new KeyNotFoundException("Resource not found: " + resource);
            }

            var value = context.Languages.SelectMany(language => new[] { language, language.Split('-')[0] })
                .Where(language => language.Length > 0)
                .Select(language => Find(language, resource))
                .FirstOrDefault(found => found != null);
            return new ResourceCandidate(value ?? string.Empty);
        }

        private string Find(string language, string resource)
        {
            var file = Path.Combine(_folder, language, _name + ".resw");
            return File.Exists(file)
                ? XDocument.Load(file).Root.Elements("data").FirstOrDefault(data => (string)data.Attribute("name") == resource)?.Element("value")?.Value
                : null;
        }
    }
}

namespace Windows.System
{
    public static class MemoryManager
    {
        /// <summary>This machine's physical memory, in bytes (MemTotal of /proc/meminfo).</summary>
        public static ulong AppMemoryUsageLimit =>
            ulong.Parse(File.ReadLines("/proc/meminfo").First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
    }
}
