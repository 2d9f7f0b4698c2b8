using NAudio.Wave;
using Newtonsoft.Json.Linq;
using System;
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
		const string API_KEY = "sk-...";

		public async Task StartAsync()
		{
			_socket = new ClientWebSocket();
			_socket.Options.SetRequestHeader("Authorization", "Bearer " + API_KEY);

			await _socket.ConnectAsync(new Uri("wss://api.openai.com/v1/audio/ws"), CancellationToken.None);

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
				if (_socket.State == WebSocketState.Open)
				{
					await _socket.SendAsync(
						new ArraySegment<byte>(a.Buffer, 0, a.BytesRecorded),
						WebSocketMessageType.Binary,
						true,
						CancellationToken.None
					);
				}
			};

			_waveIn.StartRecording();
		}

		async Task ReceiveLoopAsync()
		{
			var buffer = new byte[4096];

			while (_socket.State == WebSocketState.Open)
			{
				var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				string json = Encoding.UTF8.GetString(buffer, 0, result.Count);

				Console.WriteLine("RESPONSE: " + json);
			}
		}

		public async Task StopAsync()
		{
			_waveIn?.StopRecording();
			if (_socket != null && _socket.State == WebSocketState.Open)
			{
				await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Done", CancellationToken.None);
			}
		}
	}

}
