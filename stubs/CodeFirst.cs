// Stand-in for Entity Framework Code First CTP5, built on the EF4 stand-in.
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Data.Entity.Database;
using System.Data.Entity.ModelConfiguration;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Linq;
using System.Reflection;

namespace System.Data.Entity
{
    public interface IDbSet<T> : IQueryable<T> where T : class
    {
        T Add(T entity);
    }

    // The set of a DbContext property, named after it.
    class DbSet<T>(ObjectContext context, string name) : ObjectSet<T>(context, name), IDbSet<T> where T : class
    {
        public T Add(T entity)
        {
            context.AddObject(name, entity);
            return entity;
        }
    }

    // A unit of work over its IDbSet properties.
    public class DbContext : IDisposable
    {
        internal readonly ObjectContext Objects;
        internal readonly List<(string Name, Type Type)> Sets = new List<(string, Type)>();

        protected DbContext()
        {
            // Always uses the Mono.Data.Sqlite provider and sets no connection string on it,
            // unlike Entity Framework, which picks a database by convention from the context's
            // name.
            Database = new DbDatabase(DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection());
            Objects = new ObjectContext(new EntityConnection(Database.Connection), GetType().Name) { Using = () => Database.Initialize(this) };
            foreach (var property in GetType().GetProperties().Where(p => p.PropertyType.Name == typeof(IDbSet<>).Name))
            {
                var type = property.PropertyType.GetGenericArguments()[0];
                Sets.Add((property.Name, type));
                property.SetValue(this, Activator.CreateInstance(typeof(DbSet<>).MakeGenericType(type), Objects, property.Name));
            }
        }

        public DbDatabase Database { get; }
        protected virtual void OnModelCreating(ModelBuilder modelBuilder) { }
        /// <summary>
        /// The builder passed here is empty, so OnModelCreating can change nothing, unlike Entity
        /// Framework, whose ModelBuilder configures the model.
        /// </summary>
        internal void BuildModel() => OnModelCreating(new ModelBuilder());
        public int SaveChanges() => Objects.SaveChanges();
        public void Dispose() => Objects.Dispose();
    }
}

namespace System.Data.Entity.ModelConfiguration
{
    // The model comes from the entity classes' attributes.
    public class ModelBuilder { }
}

namespace System.Data.Entity.Database
{
    // Runs the initializer on the first use of a context type and connection.
    public class DbDatabase(DbConnection connection)
    {
        static readonly Dictionary<Type, Action<DbContext>> initializers = new Dictionary<Type, Action<DbContext>>();
        static readonly HashSet<string> initialized = new HashSet<string>();

        public DbConnection Connection { get; } = connection;

        public static void SetInitializer<TContext>(IDatabaseInitializer<TContext> strategy) where TContext : DbContext
        {
            lock (initialized) initializers[typeof(TContext)] = context => strategy.InitializeDatabase((TContext)context);
        }

        internal void Initialize(DbContext context)
        {
            lock (initialized)
                if (initialized.Add(context.GetType() + Connection.ConnectionString))
                {
                    context.BuildModel();
                    if (initializers.TryGetValue(context.GetType(), out var initialize)) initialize(context);
                }
        }
    }

    public interface IDatabaseInitializer<in TContext> where TContext : DbContext
    {
        void InitializeDatabase(TContext context);
    }

    // (Re)creates and seeds tables that are missing or differ from the model.
    public class DropCreateDatabaseIfModelChanges<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        public void InitializeDatabase(TContext context)
        {
            var tables = context.Sets.ToDictionary(s => s.Name, s => $"CREATE TABLE {s.Name} ({string.Join(", ", ObjectContext.Columns(s.Type).Select(Column))})");
            string Stored(string name)
            {
                using (var command = context.Objects.Command("SELECT sql FROM sqlite_master WHERE name = @name", ("@name", name)))
                    return command.ExecuteScalar() as string;
            }
            // Compares each table's stored CREATE statement with one built from the entity
            // properties, where Entity Framework compares a hash of the whole model kept in the
            // database.
            if (tables.All(t => Stored(t.Key) == t.Value)) return;
            foreach (var table in tables)
                using (var command = context.Objects.Command($"DROP TABLE IF EXISTS {table.Key}; {table.Value}"))
                    command.ExecuteNonQuery();
            Seed(context);
        }

        protected virtual void Seed(TContext context) { }

        // SQLite enforces a length only by a CHECK.
        static string Column(PropertyInfo property)
        {
            var max = property.GetCustomAttribute<MaxLengthAttribute>();
            var type = property.PropertyType == typeof(Guid) ? "uniqueidentifier" : property.PropertyType == typeof(string) ? "nvarchar" : property.PropertyType.Name;
            return $"{property.Name} {type}" + (max == null ? "" : $"({max.Length}) CHECK (length({property.Name}) <= {max.Length})")
                + (property.IsDefined(typeof(RequiredAttribute)) ? " NOT NULL" : "") + (property.IsDefined(typeof(KeyAttribute)) ? " PRIMARY KEY" : "");
        }
    }
}
