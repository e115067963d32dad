namespace WcfPhoneAppService {
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Data.EntityClient;
    using System.Runtime.Serialization;
    using System;

    #region Contexts
    
    public class PersonsDbEntities : ObjectContext {
        #region Constructors
    
        /// <summary>
        /// Initializes a new PersonsDbEntities object using the connection string found in the 'PersonsDbEntities' section of the application configuration file.
        /// </summary>
        public PersonsDbEntities() : 
                base("name=PersonsDbEntities", "PersonsDbEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new PersonsDbEntities object.
        /// </summary>
        public PersonsDbEntities(string connectionString) : 
                base(connectionString, "PersonsDbEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Initialize a new PersonsDbEntities object.
        /// </summary>
        public PersonsDbEntities(EntityConnection connection) : 
                base(connection, "PersonsDbEntities") {
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        #endregion
        #region ObjectSet Properties
    
        public ObjectSet<Person> People {
            get {
                if ((_People == null)) {
                    _People = base.CreateObjectSet<Person>("People");
                }
                return _People;
            }
        }
        private ObjectSet<Person> _People;

        #endregion

        #region AddTo Methods
        /// <summary>
        /// Deprecated Method for adding a new object to the People EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToPeople(Person person) {
            base.AddObject("People", person);
        }

        #endregion

    }

    #endregion

    
    #region Entities
    
    [EdmEntityTypeAttribute(NamespaceName="PersonsDbModel", Name="Person")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Person : EntityObject {
        #region Factory Method
    
        /// <summary>
        /// Create a new Person object.
        /// </summary>
        /// <param name="personID">Initial value of the PersonID property.</param>
        /// <param name="firstName">Initial value of the FirstName property.</param>
        /// <param name="lastName">Initial value of the LastName property.</param>
        public static Person CreatePerson(global::System.Guid personID, global::System.String firstName, global::System.String lastName) {
            Person person = new Person();
            person.PersonID = personID;
            person.FirstName = firstName;
            person.LastName = lastName;
            return person;
        }
        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PersonID {
            get {
                return _PersonID;
            }
            set {
                if ((_PersonID != value)) {
                    this.ReportPropertyChanging("PersonID");
                    _PersonID = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PersonID");
                }
            }
        }
        private global::System.Guid _PersonID;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String FirstName {
            get {
                return _FirstName;
            }
            set {
                this.ReportPropertyChanging("FirstName");
                _FirstName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("FirstName");
            }
        }
        private global::System.String _FirstName;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String LastName {
            get {
                return _LastName;
            }
            set {
                this.ReportPropertyChanging("LastName");
                _LastName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("LastName");
            }
        }
        private global::System.String _LastName;

        #endregion

    }

    #endregion

    
}
