// Stand-in for the engine's UnityWebRequest: real HTTP through HttpClient, with STANDIN_HOSTS sending fixed hosts to local addresses.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking;

public interface IMultipartFormSection
{
    string sectionName { get; }
    byte[] sectionData { get; }
}

public class MultipartFormDataSection : IMultipartFormSection
{
    public MultipartFormDataSection(string name, string data) => (sectionName, sectionData) = (name, Encoding.UTF8.GetBytes(data));

    public string sectionName { get; }
    public byte[] sectionData { get; }
}

public class UploadHandler
{
    internal byte[] data;
}

public class UploadHandlerRaw : UploadHandler
{
    public UploadHandlerRaw(byte[] data) => this.data = data;
}

public class DownloadHandler
{
    internal byte[] bytes;
    public byte[] data => bytes;
    public string text => bytes is null ? "" : Encoding.UTF8.GetString(bytes);
}

public class DownloadHandlerBuffer : DownloadHandler { }

public class UnityWebRequestAsyncOperation : AsyncOperation
{
    internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;
    internal UnityWebRequest webRequest { get; }
    public override bool isDone => webRequest.isDone;
}

public class UnityWebRequest : IDisposable
{
    public const string kHttpVerbPOST = "POST";
    private static readonly HttpClient Client = new();

    private readonly Dictionary<string, string> _headers = new();
    private readonly CancellationTokenSource _cancel = new();
    private List<IMultipartFormSection> _form;
    private volatile bool _done;
    private volatile string _error;
    private volatile int _result;
    private bool _sent;

    public UnityWebRequest(string url, string method) => (this.url, this.method) = (url, method);

    public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

    internal string url { get; set; }
    internal string method { get; set; }
    public UploadHandler uploadHandler { get; set; }
    public DownloadHandler downloadHandler { get; set; }
    public Result result => (Result)_result;
    public string error => _error;
    public bool isDone => _done;

    public static UnityWebRequest Get(string uri) => new(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

    public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) =>
        new(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer(), _form = multipartFormSections };

    public void SetRequestHeader(string name, string value) => _headers[name] = value;

    public UnityWebRequestAsyncOperation SendWebRequest()
    {
        if (_sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be reused.");
        _sent = true;
        Task.Run(SendAsync);
        return new UnityWebRequestAsyncOperation(this);
    }

    public void Dispose() => _cancel.Cancel();

    private async Task SendAsync()
    {
        try
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), MapHost(new Uri(url)));
            if (_form is not null)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var section in _form) multipart.Add(new ByteArrayContent(section.sectionData), section.sectionName);
                message.Content = multipart;
            }
            else if (uploadHandler?.data is { } body) message.Content = new ByteArrayContent(body);
            foreach (var (name, value) in _headers)
            {
                if (value is null) continue;
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    if (message.Content is not null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(value);
                }
                else message.Headers.TryAddWithoutValidation(name, value);
            }
            using var response = await Client.SendAsync(message, _cancel.Token).ConfigureAwait(false);
            var bytes = await response.Content.ReadAsByteArrayAsync(_cancel.Token).ConfigureAwait(false);
            if (downloadHandler is not null) downloadHandler.bytes = bytes;
            var code = (int)response.StatusCode;
            if (code >= 400)
            {
                _error = $"HTTP/1.1 {code} {response.ReasonPhrase}".TrimEnd();
                _result = (int)Result.ProtocolError;
            }
            else _result = (int)Result.Success;
        }
        catch (Exception e)
        {
            _error = e is OperationCanceledException ? "Request aborted" : e.Message;
            _result = (int)Result.ConnectionError;
        }
        finally { _done = true; }
    }

    // STANDIN_HOSTS ("host=http://127.0.0.1:PORT,...", read at each request): the listed hosts go to the mapped
    // address's scheme, host and port; path and query are kept.
    internal static Uri MapHost(Uri uri)
    {
        foreach (var entry in (Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = entry.Split('=', 2, StringSplitOptions.TrimEntries);
            if (parts.Length == 2 && parts[0].Equals(uri.Host, StringComparison.OrdinalIgnoreCase)
                && Uri.TryCreate(parts[1], UriKind.Absolute, out var to))
                return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
        }
        return uri;
    }
}
