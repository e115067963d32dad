/*
 * Defines the person record that the database context stores, with annotations giving its key,
 * required fields and maximum name lengths.
 */
using System.ComponentModel.DataAnnotations;

namespace WcfPhoneAppService
{
    /// <summary>
    /// A person, by name.
    /// </summary>
    public class Person
    {
        #region Fields and Properties

        [Key]
        [Required]
        public System.Guid PersonID { get; set; }

        /// <summary>
        /// Both names are required and limited to 30 characters.
        /// </summary>
        [Required]
        [MaxLength(30)]
        public string FirstName { get; set; }

        [Required]
        [MaxLength(30)]
        public string LastName { get; set; }

        #endregion Fields and Properties
    }

}
