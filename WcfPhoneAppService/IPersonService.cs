using System.ServiceModel;

namespace WcfPhoneAppService
{
    /// <summary>
    /// Defines a WCF service for modifying Person records.
    /// </summary>
    [ServiceContract(Namespace = "")]
    public interface IPersonService
    {
        /// <summary>
        /// Gets an array of Person records in sorted order.
        /// </summary>
        /// <returns>The array, empty if no records exist</returns>
        [OperationContract]
        Person[] GetPeople();

        /// <summary>
        /// Adds a Person record.
        /// </summary>
        /// <param name="person">The Person to add.</param>
        [OperationContract]
        void AddPerson(Person person);
    }
}
