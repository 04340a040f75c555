// Stand-in for Microsoft.SharePoint.Client.ClientObject, ClientObjectCollection<T> and ClientResult<T> (CSOM runtime).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A server object seen from the client: the properties loaded so far and the child objects made from it.</summary>
    public abstract class ClientObject
    {
        private readonly Dictionary<string, object> objectData = new Dictionary<string, object>();
        private readonly Dictionary<string, ClientObject> childObjects = new Dictionary<string, ClientObject>();

        protected ClientObject(ClientRuntimeContext context, ObjectPath objectPath)
        {
            this.Context = context;
            this.Path = objectPath;
        }

        public ClientRuntimeContext Context { get; private set; }

        public ObjectPath Path { get; internal set; }

        /// <summary>Null until loaded; then whether the server had no such object.</summary>
        public bool? ServerObjectIsNull { get; internal set; }

        public bool IsPropertyAvailable(string propertyName)
        {
            return this.objectData.ContainsKey(propertyName);
        }

        public bool IsObjectPropertyInstantiated(string propertyName)
        {
            ClientObject child;
            return this.childObjects.TryGetValue(propertyName, out child) && child.IsLoaded;
        }

        internal virtual bool IsLoaded
        {
            get { return this.ServerObjectIsNull.HasValue; }
        }

        protected T GetProperty<T>(string propertyName)
        {
            object value;
            if (!this.objectData.TryGetValue(propertyName, out value))
            {
                throw new PropertyOrFieldNotInitializedException(propertyName);
            }

            return (T)ClientValueConverter.Convert(value, typeof(T));
        }

        /// <summary>The child object behind a property (made once, with a property path on this object).</summary>
        protected T GetChildObject<T>(string propertyName) where T : ClientObject
        {
            ClientObject child;
            if (!this.childObjects.TryGetValue(propertyName, out child))
            {
                child = CreateObject(typeof(T), this.Context, new ObjectPathProperty(this.Context, this.Path, propertyName));
                this.childObjects.Add(propertyName, child);
            }

            return (T)child;
        }

        internal static ClientObject CreateObject(Type type, ClientRuntimeContext context, ObjectPath path)
        {
            return (ClientObject)Activator.CreateInstance(
                type,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new object[] { context, path },
                CultureInfo.InvariantCulture);
        }

        /// <summary>Fills the object from its JSON answer: scalar values and nested child objects.</summary>
        internal virtual void LoadFromJson(object json)
        {
            Dictionary<string, object> data = json as Dictionary<string, object>;
            if (data == null)
            {
                this.ServerObjectIsNull = json == null;
                return;
            }

            this.ServerObjectIsNull = false;

            object identity;
            if (data.TryGetValue("_ObjectIdentity_", out identity) && identity != null && !(this.Path is ObjectPathIdentity) && this.Path == null)
            {
                this.Path = new ObjectPathIdentity(this.Context, identity.ToString());
            }

            foreach (KeyValuePair<string, object> entry in data)
            {
                if (entry.Key.StartsWith("_", StringComparison.Ordinal))
                {
                    continue;
                }

                PropertyInfo property = this.GetType().GetProperty(entry.Key, BindingFlags.Instance | BindingFlags.Public);
                if (property != null && typeof(ClientObject).IsAssignableFrom(property.PropertyType))
                {
                    ClientObject child;
                    if (!this.childObjects.TryGetValue(entry.Key, out child))
                    {
                        child = CreateObject(property.PropertyType, this.Context, new ObjectPathProperty(this.Context, this.Path, entry.Key));
                        this.childObjects.Add(entry.Key, child);
                    }

                    child.LoadFromJson(entry.Value);
                }
                else
                {
                    this.objectData[entry.Key] = entry.Value;
                }
            }
        }

        internal void SetData(string name, object value)
        {
            this.objectData[name] = value;
        }
    }

    /// <summary>Base of all client collections.</summary>
    public abstract class ClientObjectCollection : ClientObject, IEnumerable
    {
        protected ClientObjectCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        internal abstract Type ItemType { get; }

        public abstract IEnumerator GetEnumerator();
    }

    /// <summary>A collection of client objects, filled from the "_Child_Items_" of its answer.</summary>
    public class ClientObjectCollection<T> : ClientObjectCollection, IEnumerable<T> where T : ClientObject
    {
        private List<T> items;

        protected ClientObjectCollection(ClientRuntimeContext context, ObjectPath objectPath)
            : base(context, objectPath)
        {
        }

        internal override Type ItemType
        {
            get { return typeof(T); }
        }

        internal override bool IsLoaded
        {
            get { return this.items != null; }
        }

        public int Count
        {
            get { return this.Items.Count; }
        }

        public T this[int index]
        {
            get { return this.Items[index]; }
        }

        private List<T> Items
        {
            get
            {
                if (this.items == null)
                {
                    throw new CollectionNotInitializedException();
                }

                return this.items;
            }
        }

        internal override void LoadFromJson(object json)
        {
            base.LoadFromJson(json);

            IEnumerable childItems = null;
            Dictionary<string, object> data = json as Dictionary<string, object>;
            object value;
            if (data != null && data.TryGetValue("_Child_Items_", out value))
            {
                childItems = value as IEnumerable;
            }
            else if (json is IEnumerable && !(json is string) && !(json is IDictionary))
            {
                childItems = (IEnumerable)json;
                this.ServerObjectIsNull = false;
            }

            if (childItems == null)
            {
                return;
            }

            this.items = new List<T>();
            foreach (object childJson in childItems)
            {
                ObjectPath itemPath = null;
                Dictionary<string, object> childData = childJson as Dictionary<string, object>;
                object identity;
                if (childData != null && childData.TryGetValue("_ObjectIdentity_", out identity) && identity != null)
                {
                    itemPath = new ObjectPathIdentity(this.Context, identity.ToString());
                }

                T item = (T)CreateObject(typeof(T), this.Context, itemPath);
                item.LoadFromJson(childJson);
                this.items.Add(item);
            }
        }

        public override IEnumerator GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }
    }

    /// <summary>The return value of a server method, set when the request has been executed.</summary>
    public class ClientResult<T>
    {
        public T Value { get; internal set; }

        internal void SetJson(object json)
        {
            this.Value = (T)ClientValueConverter.Convert(json, typeof(T));
        }
    }

    /// <summary>Include(...) marks which properties of the items of a collection to load; it is only read inside a Load expression.</summary>
    public static class ClientObjectQueryableExtension
    {
        /// <summary>
        /// This stub ignores the retrievals and hands back the same collection. In the real client
        /// library, Include names the item properties that Load fetches.
        /// </summary>
        public static ClientObjectCollection<T> Include<T>(this ClientObjectCollection<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }

        /// <summary>
        /// This stub ignores the retrievals and returns the collection unchanged. The real library
        /// loads the items' default properties plus those named.
        /// </summary>
        public static ClientObjectCollection<T> IncludeWithDefaultProperties<T>(this ClientObjectCollection<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }
    }

    /// <summary>Turns JSON values of the answer into the CLR types of the properties.</summary>
    internal static class ClientValueConverter
    {
        public static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (type.IsInstanceOfType(value) && !(value is string && type == typeof(object)))
            {
                return value;
            }

            if (type == typeof(object))
            {
                return value;
            }

            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                return Convert(value, nullable);
            }

            if (type == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (type == typeof(Guid))
            {
                string text = value.ToString();
                if (text.StartsWith("/Guid(", StringComparison.Ordinal))
                {
                    text = text.Substring(6, text.Length - 8);
                }
                return new Guid(text);
            }

            if (type == typeof(DateTime))
            {
                string text = value.ToString();
                if (text.StartsWith("/Date(", StringComparison.Ordinal))
                {
                    string[] parts = text.Substring(6, text.Length - 8).Split(',');
                    if (parts.Length >= 3)
                    {
                        // "/Date(" and ")/" take 6 + 2 characters off the text. This stub reads
                        // only the year, a zero-based month and the day, so
                        // "/Date(2013,4,16,13,57,18,0)/" becomes 16 May 2013 at midnight. The real
                        // client keeps the time of day as well.
                        return new DateTime(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture) + 1, int.Parse(parts[2], CultureInfo.InvariantCulture));
                    }
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(double.Parse(parts[0], CultureInfo.InvariantCulture));
                }
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }

            if (type == typeof(Version))
            {
                return Version.Parse(value.ToString());
            }

            if (type == typeof(Uri))
            {
                return new Uri(value.ToString(), UriKind.RelativeOrAbsolute);
            }

            if (type.IsEnum)
            {
                if (value is string)
                {
                    int number;
                    if (int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        return Enum.ToObject(type, number);
                    }
                    return Enum.Parse(type, (string)value, true);
                }
                return Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (type.IsPrimitive || type == typeof(decimal))
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                List<object> values = new List<object>();
                foreach (object item in (IEnumerable)value)
                {
                    values.Add(Convert(item, elementType));
                }
                Array array = Array.CreateInstance(elementType, values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    array.SetValue(values[i], i);
                }
                return array;
            }

            // A value object: its public writable properties from the JSON dictionary.
            Dictionary<string, object> data = value as Dictionary<string, object>;
            if (data != null)
            {
                object instance = Activator.CreateInstance(type, true);
                IClientValueLoader loader = instance as IClientValueLoader;
                if (loader != null)
                {
                    loader.Load(data);
                    return instance;
                }

                foreach (KeyValuePair<string, object> entry in data)
                {
                    PropertyInfo property = type.GetProperty(entry.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(instance, Convert(entry.Value, property.PropertyType), null);
                    }
                }
                return instance;
            }

            IClientValueLoader listLoader = Activator.CreateInstance(type, true) as IClientValueLoader;
            if (listLoader != null)
            {
                listLoader.Load(value);
                return listLoader;
            }

            throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name);
        }
    }

    /// <summary>A value type that reads itself from its JSON answer.</summary>
    internal interface IClientValueLoader
    {
        void Load(object json);
    }
}
