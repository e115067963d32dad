/*
 * Starts the back end once for all BackEndTests through an xUnit class fixture, after deleting two
 * SQLite files and rebuilding one of them from a SQL script, and stops it when the tests end. Each
 * test talks to the SOAP service through a channel on the first endpoint, and to the OData service
 * through raw HTTP requests whose status and body it checks. The tests share the hosts and their
 * databases, so some compare states before and after a call or use fresh guids rather than fixed
 * rows.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using WcfPhoneAppService;
using WebHost;
using Xunit;

// Starts the back end as its program does, on fresh databases.
public class BackEnd : IDisposable
{
    public BackEnd()
    {
        // File.Delete does nothing when the file is missing, so a first run needs no files in
        // place.
        File.Delete("People.sqlite");
        File.Delete("PersonsDb.sqlite");
        using (var connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
        {
            connection.ConnectionString = "Data Source=PersonsDb.sqlite";
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = File.ReadAllText("Data/PersonsDbEntities.edmx.sql");
            command.ExecuteNonQuery();
        }
        Program.Start();
    }

    public void Dispose() => Program.Stop();
}

public class BackEndTests : IClassFixture<BackEnd>
{
    readonly IPersonService soap = ChannelFactory<IPersonService>.CreateChannel(new BasicHttpBinding(), Program.Soap.Description.Endpoints[0].Address);

    string People() => string.Join(", ", soap.GetPeople().Select(p => $"{p.FirstName} {p.LastName}"));

    /// <summary>
    /// An error status makes GetResponse throw a WebException that carries the response, so refused
    /// requests still give their status and body.
    /// </summary>
    static (int Status, string Body) OData(string method, string path, string body = null)
    {
        var request = WebRequest.CreateHttp(new Uri(Program.Soap.BaseAddresses[0], "PersonWcfDataService.svc/" + path));
        request.Method = method;
        if (body != null)
            using (var writer = new StreamWriter(request.GetRequestStream())) writer.Write(body);
        HttpWebResponse response;
        try { response = (HttpWebResponse)request.GetResponse(); }
        catch (WebException refused) { response = (HttpWebResponse)refused.Response; }
        using (response) return ((int)response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
    }

    /// <summary>
    /// first is inserted as raw JSON, so callers pass a quoted name with its quotes, such as "Ann",
    /// or the bare word null.
    /// </summary>
    static string Json(Guid id, string first) => $"{{\"PersonID\":\"{id}\",\"FirstName\":{first},\"LastName\":\"Adams\"}}";

    [Fact]
    public void GetPeopleSortsAndAddPersonStores()
    {
        Assert.Equal("Jane Doe, John Doe", People());
        soap.AddPerson(new Person { PersonID = Guid.NewGuid(), FirstName = "Ann", LastName = "Adams" });
        Assert.Equal("Ann Adams, Jane Doe, John Doe", People());
    }

    [Fact]
    public void AddPersonFaultsOnRepeatedIdAndMissingOrLongNames()
    {
        var before = People();
        void Faults(Guid id, string first) => Assert.ThrowsAny<FaultException>(() => soap.AddPerson(new Person { PersonID = id, FirstName = first, LastName = "Bo" }));
        Faults(soap.GetPeople()[0].PersonID, "Al");
        Faults(Guid.NewGuid(), null);
        Faults(Guid.NewGuid(), new string('a', 31));
        Assert.Equal(before, People());
    }

    [Fact]
    public void ODataReadsAndWritesPeople()
    {
        Guid ann = Guid.NewGuid(), bob = Guid.NewGuid();
        Assert.Equal(201, OData("POST", "People", Json(ann, "\"Ann\"")).Status);
        Assert.Equal(201, OData("POST", "People", Json(bob, "\"Bob\"")).Status);
        Assert.StartsWith($"{{\"d\":{{\"results\":[{Json(ann, "\"Ann\"")},", OData("GET", "People").Body);
        // The body names only FirstName, and the next GET shows LastName still Adams.
        Assert.Equal(204, OData("PUT", $"People(guid'{bob}')", "{\"FirstName\":\"Rob\"}").Status);
        Assert.Equal($"{{\"d\":{Json(bob, "\"Rob\"")}}}", OData("GET", $"People(guid'{bob}')").Body);
        Assert.Equal(204, OData("DELETE", $"People(guid'{ann}')").Status);
        Assert.Equal(404, OData("GET", $"People(guid'{ann}')").Status);
    }

    [Fact]
    public void ODataRefusesNullNamesUnreadableBodiesAndUnknownSets()
    {
        Assert.Equal(400, OData("POST", "People", Json(Guid.NewGuid(), "null")).Status);
        Assert.Equal(400, OData("POST", "People", "not json").Status);
        Assert.Equal(404, OData("GET", "Nobody").Status);
        // A GET after the refusals shows the service still answers.
        Assert.Equal(200, OData("GET", "People").Status);
    }
}
