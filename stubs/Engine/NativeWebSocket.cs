// Stand-in for the outside NativeWebSocket library: WebSocket over System.Net.WebSockets.ClientWebSocket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;
using Net = System.Net.WebSockets.WebSocketState;

namespace NativeWebSocket;

public delegate void WebSocketOpenEventHandler();
public delegate void WebSocketMessageEventHandler(byte[] data);
public delegate void WebSocketErrorEventHandler(string errorMsg);
public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

public enum WebSocketCloseCode
{
    NotSet = 0, Normal = 1000, Away = 1001, ProtocolError = 1002, UnsupportedData = 1003, Undefined = 1004,
    NoStatus = 1005, Abnormal = 1006, InvalidData = 1007, PolicyViolation = 1008, TooBig = 1009,
    MandatoryExtension = 1010, ServerError = 1011, TlsHandshakeFailure = 1015
}

public class WebSocket
{
    private readonly Uri _uri;
    private readonly List<byte[]> _received = new();
    private readonly SemaphoreSlim _sending = new(1, 1);
    private ClientWebSocket _socket;

    public WebSocket(string url) => _uri = new Uri(url);

    public event WebSocketOpenEventHandler OnOpen;
    public event WebSocketMessageEventHandler OnMessage;
    public event WebSocketErrorEventHandler OnError;
    public event WebSocketCloseEventHandler OnClose;

    // Connects, raises OnOpen, then receives until the socket closes (OnClose); a failed connection raises OnError.
    // Awaits keep the caller's context, so under the engine the events come on the frame loop's thread.
    public async Task Connect()
    {
        try
        {
            _socket = new ClientWebSocket();
            await _socket.ConnectAsync(MapHost(_uri), CancellationToken.None);
        }
        catch (Exception e)
        {
            OnError?.Invoke(e.Message);
            return;
        }
        OnOpen?.Invoke();
        var code = WebSocketCloseCode.Abnormal;
        var buffer = new byte[8192];
        var message = new MemoryStream();
        try
        {
            while (_socket.State is Net.Open or Net.CloseSent)
            {
                var r = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    code = r.CloseStatus is { } status ? (WebSocketCloseCode)(int)status : WebSocketCloseCode.NoStatus;
                    if (_socket.State == Net.CloseReceived)
                        await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                lock (_received) _received.Add(message.ToArray());
                message.SetLength(0);
            }
        }
        catch (Exception)
        {
            code = WebSocketCloseCode.Abnormal;
        }
        OnClose?.Invoke(code);
    }

    public Task Close() => _socket?.State is Net.Open or Net.CloseReceived
        ? Sending(() => _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None))
        : Task.CompletedTask;

    public Task SendText(string message) => _socket is null
        ? throw new InvalidOperationException("The WebSocket is not connected.")
        : Sending(() => _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None));

    // One send (or close) at a time, as ClientWebSocket requires.
    private async Task Sending(Func<Task> send)
    {
        await _sending.WaitAsync();
        try { await send(); }
        finally { _sending.Release(); }
    }

    // Delivers the messages received so far through OnMessage, on the caller's thread.
    public void DispatchMessageQueue()
    {
        byte[][] messages;
        lock (_received)
        {
            messages = _received.ToArray();
            _received.Clear();
        }
        foreach (var m in messages) OnMessage?.Invoke(m);
    }

    // The stand-in's DNS (STANDIN_HOSTS) applies to sockets too: host and port of the mapped address, ws or wss kept.
    private static Uri MapHost(Uri uri)
    {
        var mapped = UnityWebRequest.MapHost(uri);
        return ReferenceEquals(mapped, uri) ? uri : new UriBuilder(mapped) { Scheme = mapped.Scheme == "https" ? "wss" : "ws", Port = mapped.Port }.Uri;
    }
}
