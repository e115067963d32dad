/*
 * Publishes every entity set of PersonsDbEntities as an OData feed through WCF Data Services, with
 * full read and write access, at protocol version 2 at most.
 */
using System.Data.Services;
using System.Data.Services.Common;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using WebHost.Data;


namespace WcfPhoneAppService
{
    public class PersonWcfDataService : DataService<PersonsDbEntities>
    {
        public static void InitializeService(DataServiceConfiguration config)
        {
            // The "*" wildcard covers all entity sets, including any added to the model later.
            config.SetEntitySetAccessRule("*", EntitySetRights.All);
            config.DataServiceBehavior.MaxProtocolVersion = DataServiceProtocolVersion.V2;
        }
    }
}
