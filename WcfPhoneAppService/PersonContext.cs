using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Database;

namespace WcfPhoneAppService
{
    /// <summary>
    /// Defines a database context for Person records.
    /// </summary>
    public class PersonContext : DbContext
    {
        #region Fields and Properties

        public IDbSet<Person> Persons { get; set; }

        #endregion Fields and Properties

        #region Methods

        /// <summary>
        /// Constructs a new context instance.
        /// </summary>
        public PersonContext()
        {
            // Registering the initializer means a change to Person drops the whole database,
            // losing all stored rows, before seeding again.
            DbDatabase.SetInitializer(new PersonContextConfig());
            // Throws when the configuration has no PersonConnectionString entry, so every service
            // call would fail.
            Database.Connection.ConnectionString = ConfigurationManager.ConnectionStrings["PersonConnectionString"].ConnectionString;
        }

        /// <summary>
        /// Called when building the database model.
        /// </summary>
        /// <param name="modelBuilder">The Code First model builder.</param>
        protected override void OnModelCreating(System.Data.Entity.ModelConfiguration.ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }

        #endregion Methods
    }

    /// <summary>A configuration for the database.</summary>
    public class PersonContextConfig : DropCreateDatabaseIfModelChanges<PersonContext>
    {
        /// <summary>Create default records.</summary>
        /// <param name="context">Which context to operate on.</param>
        protected override void Seed(PersonContext context)
        {
            base.Seed(context);
            // Both seeds share the last name Doe, so the sorted list shows Jane before John.
            context.Persons.Add(new Person { PersonID = System.Guid.NewGuid(), FirstName = "John", LastName = "Doe" });
            context.Persons.Add(new Person { PersonID = System.Guid.NewGuid(), FirstName = "Jane", LastName = "Doe" });
            // Without this save the seeded rows would be discarded with the initializer's context.
            context.SaveChanges();
        }
    }
}
