// Stand-in for the OpenNETCF.IoC container (not served by any registry here): a small working
// container with only the members the program calls. Written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OpenNETCF.IoC.UI;

namespace OpenNETCF.IoC
{
    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    /// <summary>
    /// Objects kept under a string id, in the order they were added.
    /// </summary>
    public class ManagedObjectCollection<TItem> : IEnumerable<KeyValuePair<string, TItem>> where TItem : class
    {
        private readonly List<KeyValuePair<string, TItem>> m_items = new List<KeyValuePair<string, TItem>>();

        public int Count
        {
            get { return m_items.Count; }
        }

        public TItem this[string id]
        {
            get { return Get(id); }
        }

        public void Add(TItem item, string id)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (id == null) id = Guid.NewGuid().ToString();
            if (Contains(id)) throw new ArgumentException("An item with id '" + id + "' already exists");
            m_items.Add(new KeyValuePair<string, TItem>(id, item));
        }

        public TItem Get(string id)
        {
            int index = IndexOf(id);
            return index < 0 ? null : m_items[index].Value;
        }

        public T Get<T>(string id) where T : class, TItem
        {
            return Get(id) as T;
        }

        /// <summary>
        /// Returns the item under the id, creating and adding a new T when there is none.
        /// </summary>
        public T GetOrCreate<T>(string id) where T : class, TItem
        {
            var existing = Get<T>(id);
            if (existing != null) return existing;
            var created = Activator.CreateInstance<T>();
            Add(created, id);
            return created;
        }

        public bool Contains(string id)
        {
            return IndexOf(id) >= 0;
        }

        public void Remove(TItem item)
        {
            m_items.RemoveAll(p => ReferenceEquals(p.Value, item));
        }

        public void Clear()
        {
            m_items.Clear();
        }

        public List<T> FindByType<T>() where T : class
        {
            return m_items.Select(p => p.Value as T).Where(v => v != null).ToList();
        }

        private int IndexOf(string id)
        {
            return m_items.FindIndex(p => string.Equals(p.Key, id, StringComparison.Ordinal));
        }

        public IEnumerator<KeyValuePair<string, TItem>> GetEnumerator()
        {
            return m_items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Services kept under their registered type, one instance per type.
    /// </summary>
    public class ServiceCollection
    {
        private readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        /// <summary>
        /// Returns the service registered under T, or null when there is none.
        /// </summary>
        public T Get<T>() where T : class
        {
            object service;
            return m_services.TryGetValue(typeof(T), out service) ? (T)service : null;
        }

        public T GetOrCreate<T>() where T : class
        {
            return Get<T>() ?? AddNew<T>();
        }

        public T GetOrAdd<T>() where T : class
        {
            return GetOrCreate<T>();
        }

        /// <summary>
        /// Creates a T and registers it, replacing nothing: a T already registered is an error.
        /// </summary>
        public T AddNew<T>() where T : class
        {
            var service = Activator.CreateInstance<T>();
            Add<T>(service);
            return service;
        }

        public void Add<T>(T service) where T : class
        {
            Add(typeof(T), service);
        }

        public void Add(Type serviceType, object service)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (!serviceType.IsInstanceOfType(service)) throw new ArgumentException("The service is not a " + serviceType.Name);
            if (m_services.ContainsKey(serviceType)) throw new ArgumentException("A service of type " + serviceType.Name + " is already registered");
            m_services.Add(serviceType, service);
        }

        public void Remove<T>()
        {
            m_services.Remove(typeof(T));
        }

        public bool Contains<T>()
        {
            return m_services.ContainsKey(typeof(T));
        }
    }

    /// <summary>
    /// A container of items and of the smart parts (screens) that belong together.
    /// </summary>
    public class WorkItem
    {
        public WorkItem()
        {
            Items = new ManagedObjectCollection<object>();
            SmartParts = new ManagedObjectCollection<ISmartPart>();
        }

        public ManagedObjectCollection<object> Items { get; private set; }

        public ManagedObjectCollection<ISmartPart> SmartParts { get; private set; }
    }

    /// <summary>
    /// The application-wide container.
    /// </summary>
    public static class RootWorkItem
    {
        private static readonly ManagedObjectCollection<object> s_items = new ManagedObjectCollection<object>();
        private static readonly ServiceCollection s_services = new ServiceCollection();
        private static readonly ManagedObjectCollection<Workspace> s_workspaces = new ManagedObjectCollection<Workspace>();
        private static readonly ManagedObjectCollection<WorkItem> s_workItems = new ManagedObjectCollection<WorkItem>();

        public static ManagedObjectCollection<object> Items { get { return s_items; } }

        public static ServiceCollection Services { get { return s_services; } }

        public static ManagedObjectCollection<Workspace> Workspaces { get { return s_workspaces; } }

        public static ManagedObjectCollection<WorkItem> WorkItems { get { return s_workItems; } }
    }
}
