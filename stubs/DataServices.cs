// Stand-in for WCF Data Services: an ObjectContext's entity sets as OData V2 JSON over HttpListener.
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Services.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using static System.Data.Services.EntitySetRights;

namespace System.Data.Services;

[Flags]
public enum EntitySetRights { None = 0, ReadSingle = 1, ReadMultiple = 2, WriteAppend = 4, WriteReplace = 8, WriteDelete = 16, WriteMerge = 32, AllRead = 3, AllWrite = 60, All = 63 }

// How the service speaks to its clients.
public class DataServiceBehavior
{
    public DataServiceProtocolVersion MaxProtocolVersion { get; set; }
}

// The rights on each entity set ("*" for the others), and the behaviour.
public class DataServiceConfiguration
{
    readonly Dictionary<string, EntitySetRights> rules = new Dictionary<string, EntitySetRights>();
    public DataServiceBehavior DataServiceBehavior { get; } = new DataServiceBehavior();
    public void SetEntitySetAccessRule(string name, EntitySetRights rights) => rules[name] = rights;
    internal EntitySetRights RightsOf(string name) => rules.TryGetValue(name, out var rights) || rules.TryGetValue("*", out rights) ? rights : None;
}

interface IRequestHandler
{
    void ProcessRequest(HttpListenerContext http, DataServiceConfiguration configuration);
}

// Answers one request on the entity sets of a new T.
public class DataService<T> : IRequestHandler
{
    // A refused request and its HTTP status.
    class Refusal(int status, string message) : Exception(message)
    {
        internal readonly int Status = status;
    }

    void IRequestHandler.ProcessRequest(HttpListenerContext http, DataServiceConfiguration configuration)
    {
        var status = 200;
        object answer;
        try
        {
            using (var source = (ObjectContext)(object)Activator.CreateInstance<T>())
                answer = new { d = Answer(http.Request, configuration, source, ref status) };
        }
        catch (Exception failure)
        {
            var error = failure is TargetInvocationException ? failure.InnerException : failure;
            status = error is Refusal refusal ? refusal.Status : error is ConstraintException ? 400 : 500;
            answer = new { error = new { message = error.Message } };
        }
        http.Response.StatusCode = status;
        // Always answers JSON, whatever the Accept header says, where WCF Data Services answers
        // Atom unless JSON is asked for.
        http.Response.ContentType = "application/json;charset=utf-8";
        http.Response.Close(status == 204 ? new byte[0] : Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer)), false);
    }

    static object Answer(HttpListenerRequest request, DataServiceConfiguration configuration, ObjectContext source, ref int status)
    {
        // Only the last path segment is read, with a guid key at most, so query options are
        // ignored and navigation paths or other key types are not understood, unlike WCF Data
        // Services.
        var path = Regex.Match(Uri.UnescapeDataString(request.Url.Segments.Last()), @"^(\w+)(?:\(guid'([-0-9a-fA-F]{36})'\))?$");
        var name = path.Groups[1].Value;
        var set = typeof(T).GetProperty(name);
        var rights = configuration.RightsOf(name);
        if (set == null || !typeof(IQueryable).IsAssignableFrom(set.PropertyType) || (rights & AllRead) == 0)
            throw new Refusal(404, $"No entity set {name}.");
        var single = path.Groups[2].Success;
        var need = (request.HttpMethod, single) switch
        {
            ("GET", true) => ReadSingle,
            ("GET", false) => ReadMultiple,
            ("POST", false) => WriteAppend,
            ("PUT", true) => WriteReplace,
            ("MERGE", true) => WriteMerge,
            ("DELETE", true) => WriteDelete,
            _ => throw new Refusal(405, request.HttpMethod),
        };
        if ((rights & need) == 0) throw new Refusal(403, need.ToString());
        var type = set.PropertyType.GetGenericArguments()[0];
        var columns = ObjectContext.Columns(type);
        var key = ObjectContext.Key(columns);
        var entries = ((IEnumerable)set.GetValue(source)).Cast<object>();
        Dictionary<string, object> Fields(object entry) => columns.ToDictionary(c => c.Name, c => c.GetValue(entry));
        if (need == ReadMultiple)
        {
            var results = entries.Select(Fields).ToList();
            return configuration.DataServiceBehavior.MaxProtocolVersion == DataServiceProtocolVersion.V1 ? (object)results : new { results };
        }
        var entry = single ? entries.FirstOrDefault(e => key.GetValue(e).Equals(Guid.Parse(path.Groups[2].Value))) ?? throw new Refusal(404, "No such entry.")
            : Activator.CreateInstance(type);
        if (need == ReadSingle) return Fields(entry);
        if (need == WriteDelete) source.DeleteObject(entry);
        else
            try
            {
                var body = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(new StreamReader(request.InputStream).ReadToEnd());
                // Only properties present in the body are set, for PUT as for MERGE, whereas WCF
                // Data Services resets the properties a PUT leaves out.
                foreach (var column in columns.Where(c => body.ContainsKey(c.Name)))
                    column.SetValue(entry, column.PropertyType == typeof(Guid) ? Guid.Parse((string)body[column.Name]) : body[column.Name]);
            }
            catch (Exception unreadable) when (unreadable is not TargetInvocationException)
            {
                throw new Refusal(400, unreadable.Message);
            }
        if (need == WriteAppend) source.AddObject(name, entry);
        source.SaveChanges();
        status = need == WriteAppend ? 201 : 204;
        return Fields(entry);
    }
}

// Serves a data service type, one request after another.
public class DataServiceHost(Type serviceType, Uri[] baseAddresses)
{
    readonly HttpListener listener = new HttpListener();

    public void Open()
    {
        var configuration = new DataServiceConfiguration();
        serviceType.GetMethod("InitializeService").Invoke(null, new object[] { configuration });
        foreach (var address in baseAddresses) listener.Prefixes.Add(address.ToString());
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
                try
                {
                    var http = listener.GetContext();
                    ((IRequestHandler)Activator.CreateInstance(serviceType)).ProcessRequest(http, configuration);
                }
                catch (Exception failure)
                {
                    if (listener.IsListening) Console.Error.WriteLine(failure.Message);
                }
        }) { IsBackground = true }.Start();
    }

    public void Close() => listener.Close();
}
