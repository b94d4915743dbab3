// Stand-in for the WebSocket client class that BattleSocket uses: hands on to System.Net.WebSockets.ClientWebSocket; connecting, receiving and sending run on background tasks (the frame loop waits for connecting and sending, and for each frame's time while the game polls), and received texts wait in a queue for RecvString.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class WebSocket
{
	// The error once the connection has closed, from either side.
	const string Closed = "The WebSocket connection has already been closed.";

	readonly Uri url;
	readonly ClientWebSocket socket = new ClientWebSocket();
	// Received texts in order; a null entry marks the failure that ended the connection (its text in failure).
	readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
	string failure;
	// The last of the sends, which go out one after another.
	Task sending = Task.CompletedTask;

	// Null until the connection fails; set when RecvString comes to the failure, after the texts received before it.
	public string error { get; private set; }

	public WebSocket(Uri url) { this.url = url; }

	// Yield it in a coroutine: done when connected or failed.
	public IEnumerator Connect()
	{
		Task connecting = socket.ConnectAsync(url, CancellationToken.None);
		UnityEngine.Engine.TrackIO(connecting);
		while (!connecting.IsCompleted) yield return null;
		if (connecting.IsFaulted) error = connecting.Exception.InnerException.Message;
		else if (connecting.IsCanceled) error = "The connection was cancelled.";
		else Task.Run(Receive);
	}

	public void SendString(string text)
	{
		byte[] data = Encoding.UTF8.GetBytes(text);
		After(() => socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None));
	}

	// Null when nothing has arrived. The game polls it once a frame; the frame waits its time out, so
	// that game time keeps to the server's (its pings) while a connection is polled.
	public string RecvString()
	{
		UnityEngine.Engine.TrackIO(Task.Delay(TimeSpan.FromSeconds(UnityEngine.Time.deltaTime)));
		string text;
		if (!received.TryDequeue(out text)) return null;
		if (text == null) error = failure;
		return text;
	}

	public void Close()
	{
		After(() => socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived
			? socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)
			: Task.CompletedTask);
	}

	async Task Receive()
	{
		byte[] buffer = new byte[8192];
		MemoryStream message = new MemoryStream();
		try
		{
			while (true)
			{
				WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				if (result.MessageType == WebSocketMessageType.Close)
				{
					Close();
					Fail(Closed);
					return;
				}
				message.Write(buffer, 0, result.Count);
				if (result.EndOfMessage)
				{
					received.Enqueue(Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
					message.SetLength(0);
				}
			}
		}
		catch (Exception e) { Fail(e); }
	}

	// The socket takes one send at a time, so each waits for the one before.
	void After(Func<Task> send)
	{
		lock (socket) sending = Next(sending, send);
		UnityEngine.Engine.TrackIO(sending);
	}

	async Task Next(Task before, Func<Task> send)
	{
		await before;
		try { await send(); }
		catch (Exception e) { Fail(e); }
	}

	void Fail(Exception e)
	{
		Fail(socket.State == WebSocketState.Open || socket.State == WebSocketState.Connecting ? e.Message : Closed);
	}

	// Only the first failure counts.
	void Fail(string text)
	{
		lock (received)
		{
			if (failure != null) return;
			failure = text;
			received.Enqueue(null);
		}
	}
}
