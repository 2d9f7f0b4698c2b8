/*
 * Streams microphone audio over a WebSocket as binary 16 kHz, 16-bit mono PCM, and prints each
 * text message received. StartAsync connects with a bearer header, starts recording and then
 * awaits the receive loop, so it does not complete while the socket stays open. Recorder callbacks
 * share one send lock. StopAsync ends recording, closes the socket if it is still open, and
 * disposes both.
 */
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoVex
{
	class OpenAIRealtimeClient
	{
		ClientWebSocket _socket;
		WaveInEvent _waveIn;
		SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
		/// <summary>
		/// The key is read once, when the type is initialised.
		/// </summary>
		static readonly string API_KEY = Environment.GetEnvironmentVariable("OPENAI_API_KEY");

		public async Task StartAsync()
		{
			_socket = new ClientWebSocket();
			_socket.Options.SetRequestHeader("Authorization", "Bearer " + API_KEY);

			await _socket.ConnectAsync(new Uri("wss://api.openai.com/v1/audio/ws"), CancellationToken.None);

			// Recording starts before the receive loop is awaited, because that loop only returns
			// once the socket leaves the Open state.
			StartMicrophone();
			await ReceiveLoopAsync();
		}

		void StartMicrophone()
		{
			_waveIn = new WaveInEvent
			{
				WaveFormat = new WaveFormat(16000, 16, 1)
			};

			_waveIn.DataAvailable += async (s, a) =>
			{
				// One send at a time: the socket refuses a second send while one is pending, and the
				// recorder reuses its buffer, so the bytes are copied before waiting.
				byte[] data = a.Buffer.Take(a.BytesRecorded).ToArray();
				await _sendLock.WaitAsync();
				try
				{
					// Audio chunks that arrive after the socket stops being open are dropped.
					if (_socket.State == WebSocketState.Open)
					{
						await _socket.SendAsync(
							new ArraySegment<byte>(data),
							WebSocketMessageType.Binary,
							true,
							CancellationToken.None
						);
					}
				}
				finally
				{
					_sendLock.Release();
				}
			};

			_waveIn.StartRecording();
		}

		async Task ReceiveLoopAsync()
		{
			var buffer = new byte[4096];
			var message = new MemoryStream();

			while (_socket.State == WebSocketState.Open)
			{
				var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				// A message can arrive in several 4096-byte reads. The reads are appended until
				// EndOfMessage, then the stream is emptied for reuse.
				message.Write(buffer, 0, result.Count);
				if (!result.EndOfMessage) continue;
				string json = Encoding.UTF8.GetString(message.ToArray());
				message.SetLength(0);

				Console.WriteLine("RESPONSE: " + json);
			}
		}

		public async Task StopAsync()
		{
			_waveIn?.StopRecording();
			_waveIn?.Dispose();
			// Only an open socket is closed with a close handshake. In any other state it is just
			// disposed.
			if (_socket != null && _socket.State == WebSocketState.Open)
			{
				await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Done", CancellationToken.None);
			}
			_socket?.Dispose();
		}
	}

}
