using System.Linq;
using System.ServiceModel.Activation;

namespace WcfPhoneAppService
{
    /// <summary>
    /// Implements the WCF service.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class PersonService : IPersonService
    {
        /// <summary>
        /// Gets an array of Person records in sorted order.
        /// </summary>
        /// <returns>The array, empty if no records exist</returns>
        public Person[] GetPeople()
        {
            using (var context = new PersonContext())
            {
                // ToArray runs the query before the context is disposed; returning the query
                // itself would fail once the using block ends.
                return (from one in context.Persons
                        orderby one.LastName, one.FirstName
                        select one).ToArray();
            }
        }

        /// <summary>
        /// Adds a Person record.
        /// </summary>
        /// <param name="person">The Person to add.</param>
        public void AddPerson(Person person)
        {
            using (var context = new PersonContext())
            {
                // The caller's PersonID is kept as given, so a repeated or empty Guid fails at
                // SaveChanges.
                context.Persons.Add(person);
                context.SaveChanges();
            }
        }
    }
}
