// Stand-in for Entity Framework 4: entities kept in tables through ADO.NET.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data.Common;
using System.Data.EntityClient;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using static System.Data.DataRowState;

namespace System.Data.EntityClient
{
    // The store connection that "name=…" or "provider=…;provider connection string='…'" names.
    public class EntityConnection
    {
        public DbConnection StoreConnection { get; }

        public EntityConnection(string connectionString)
        {
            if (connectionString.StartsWith("name="))
                connectionString = ConfigurationManager.ConnectionStrings[connectionString.Substring(5)].ConnectionString;
            // Only the provider and provider connection string keywords are read; metadata is
            // ignored, while Entity Framework loads the model from it.
            var parts = new DbConnectionStringBuilder { ConnectionString = connectionString };
            StoreConnection = DbProviderFactories.GetFactory((string)parts["provider"]).CreateConnection();
            StoreConnection.ConnectionString = (string)parts["provider connection string"];
        }

        internal EntityConnection(DbConnection storeConnection) => StoreConnection = storeConnection;
    }
}

namespace System.Data.Objects
{
    // Options of a context; no related ends are lazily loaded.
    public class ObjectContextOptions
    {
        public bool LazyLoadingEnabled { get; set; }
    }

    // Where a tracked entity stands.
    class ObjectStateEntry
    {
        internal string EntitySet;
        internal DataRowState State;
    }

    // Tracks one object per key for the rows it reads, and writes their changes in SaveChanges.
    public class ObjectContext : IDisposable
    {
        readonly DbConnection store;
        readonly Dictionary<object, ObjectStateEntry> entries = new Dictionary<object, ObjectStateEntry>();
        internal Action Using;

        public ObjectContext(string connectionString, string defaultContainerName) : this(new EntityConnection(connectionString), defaultContainerName) { }

        /// <summary>
        /// The container name is ignored and entity set names serve directly as table names, unlike
        /// Entity Framework, which maps them through the model.
        /// </summary>
        public ObjectContext(EntityConnection connection, string defaultContainerName) => store = connection.StoreConnection;

        public ObjectContextOptions ContextOptions { get; } = new ObjectContextOptions();

        public ObjectSet<T> CreateObjectSet<T>(string entitySetName) where T : class => new ObjectSet<T>(this, entitySetName);

        public void AddObject(string entitySetName, object entity)
        {
            Using?.Invoke();
            Track(entity, entitySetName, Added);
        }

        /// <summary>
        /// An entity that is not tracked raises KeyNotFoundException here, where Entity Framework
        /// raises InvalidOperationException.
        /// </summary>
        public void DeleteObject(object entity) => entries[entity].State = Deleted;

        public int SaveChanges()
        {
            Using?.Invoke();
            // Only states set by AddObject, DeleteObject or ReportPropertyChanged are written;
            // changes to plain objects go undetected, where Entity Framework detects them by
            // comparing snapshots.
            var changes = entries.Where(e => e.Value.State != Unchanged).ToList();
            using (var transaction = Store.BeginTransaction())
            {
                foreach (var change in changes)
                {
                    var columns = Columns(change.Key.GetType());
                    var names = columns.Select(c => c.Name).ToList();
                    var key = Key(columns).Name;
                    var set = change.Value.EntitySet;
                    var sql = change.Value.State == Added ? $"INSERT INTO {set} ({string.Join(", ", names)}) VALUES (@{string.Join(", @", names)})"
                        : change.Value.State == Modified ? $"UPDATE {set} SET {string.Join(", ", names.Select(n => $"{n} = @{n}"))} WHERE {key} = @{key}"
                        : $"DELETE FROM {set} WHERE {key} = @{key}";
                    using (var command = Command(sql, columns.Select(c => ("@" + c.Name, c.GetValue(change.Key))).ToArray()))
                        command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            foreach (var change in changes)
                if (change.Value.State == Deleted) entries.Remove(change.Key);
                else change.Value.State = Unchanged;
            return changes.Count;
        }

        public void Dispose() => store.Dispose();

        internal IEnumerable<T> Load<T>(string entitySet)
        {
            Using?.Invoke();
            var columns = Columns(typeof(T));
            var key = Key(columns);
            // Each enumeration reads the whole table and LINQ runs in memory, where Entity
            // Framework translates queries to SQL.
            using (var command = Command($"SELECT {string.Join(", ", columns.Select(c => c.Name))} FROM {entitySet}"))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    object row = Activator.CreateInstance<T>();
                    for (var i = 0; i < columns.Length; i++) columns[i].SetValue(row, reader.IsDBNull(i) ? null : reader.GetValue(i));
                    var known = entries.FirstOrDefault(e => e.Value.EntitySet == entitySet && key.GetValue(e.Key).Equals(key.GetValue(row))).Key;
                    if (known == null) Track(row, entitySet, Unchanged);
                    yield return (T)(known ?? row);
                }
        }

        DbConnection Store
        {
            get
            {
                if (store.State != ConnectionState.Open) store.Open();
                return store;
            }
        }

        internal DbCommand Command(string sql, params (string Name, object Value)[] parameters)
        {
            var command = Store.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        // The EdmScalarProperty properties, or all of a class that has none.
        internal static PropertyInfo[] Columns(Type type)
        {
            var scalars = type.GetProperties().Where(p => p.IsDefined(typeof(EdmScalarPropertyAttribute))).ToArray();
            return scalars.Length > 0 ? scalars : type.GetProperties();
        }

        /// <summary>
        /// A single key property is taken, where Entity Framework also allows composite keys.
        /// </summary>
        internal static PropertyInfo Key(PropertyInfo[] columns) =>
            columns.First(c => c.GetCustomAttribute<EdmScalarPropertyAttribute>()?.EntityKeyProperty ?? c.IsDefined(typeof(KeyAttribute)));

        void Track(object entity, string entitySet, DataRowState state)
        {
            var entry = entries[entity] = new ObjectStateEntry { EntitySet = entitySet, State = state };
            if (entity is StructuralObject structural) structural.Entry = entry;
        }
    }

    // A query over the rows of an entity set's table.
    public class ObjectSet<T>(ObjectContext context, string entitySetName) : IQueryable<T> where T : class
    {
        // Read at each run; Mono's LINQ loops on a query over another IQueryable.
        readonly IQueryable<T> rows = context.Load<T>(entitySetName).AsQueryable();

        public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public Type ElementType => typeof(T);
        public Expression Expression => rows.Expression;
        public IQueryProvider Provider => rows.Provider;
    }
}

namespace System.Data.Objects.DataClasses
{
    // Checks an entity's values, and marks it modified when one changes.
    public abstract class StructuralObject
    {
        internal ObjectStateEntry Entry;

        public static Guid SetValidValue(Guid value) => value;

        public static string SetValidValue(string value, bool isNullable) =>
            value != null || isNullable ? value : throw new ConstraintException("The value cannot be null.");

        protected void ReportPropertyChanging(string property)
        {
            if (Entry != null && Entry.State != Added && ObjectContext.Key(ObjectContext.Columns(GetType())).Name == property)
                throw new InvalidOperationException($"{property} is a key.");
        }

        protected void ReportPropertyChanged(string property)
        {
            if (Entry?.State == Unchanged) Entry.State = Modified;
        }
    }

    // Base of the generated entity classes.
    public abstract class EntityObject : StructuralObject { }

    // An entity class's type in the conceptual model.
    public sealed class EdmEntityTypeAttribute : Attribute
    {
        public string NamespaceName { get; set; }
        public string Name { get; set; }
    }

    // Marks a column; EntityKeyProperty marks the key.
    public sealed class EdmScalarPropertyAttribute : Attribute
    {
        public bool EntityKeyProperty { get; set; }
        public bool IsNullable { get; set; }
    }
}
