/*
 * Opens a SOAP host for PersonService and an OData host for PersonWcfDataService under the SOAP
 * host's first base address, prints both addresses, and on Enter closes the two hosts in reverse
 * order.
 */
using System;
using System.Data.Services;
using System.ServiceModel;
using WcfPhoneAppService;

namespace WebHost
{
    // The start: hosts the SOAP service and the OData service at the base address that App.config gives.
    public static class Program
    {
        public static ServiceHost Soap;
        public static DataServiceHost Data;

        public static void Start()
        {
            Soap = new ServiceHost(typeof(PersonService));
            // Resolving against the base keeps its last segment only if the base ends in a slash;
            // otherwise that segment is replaced.
            var data = new Uri(Soap.BaseAddresses[0], "PersonWcfDataService.svc/");
            Data = new DataServiceHost(typeof(PersonWcfDataService), new[] { data });
            Soap.Open();
            Data.Open();
            Console.WriteLine($"SOAP:  {Soap.Description.Endpoints[0].Address}\nOData: {data}");
        }

        public static void Stop()
        {
            Data.Close();
            Soap.Close();
        }

        public static void Main()
        {
            Start();
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            Stop();
        }
    }
}
