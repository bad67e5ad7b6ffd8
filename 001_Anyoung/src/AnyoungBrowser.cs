/*
 * Finds devices on the local network by broadcasting an ASCII inquiry over UDP to port 15112 and
 * collecting replies on port 15113. SearchAsync starts ListenAsync before SendAsync. The receiving
 * socket is created before ListenAsync's first await, so it is bound before the broadcast goes
 * out. Each accepted reply is parsed, filtered by model code, stored and raised through
 * TalvoraFound at once. The final list is sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Anyoung
{
	public class AnyoungBrowser
	{
		private const int SendPort = 15112;
		private const int ListenPort = 15113;
		private const int TimeoutMilliseconds = 1000;
		private const string RequestMessage = "HELLOINQUIRY:Anyoung Talvora From AMM at:15113";

		private static readonly byte[] BufferMessage = Encoding.ASCII.GetBytes(RequestMessage);
		private static readonly IPEndPoint ListenEndPoint = new IPEndPoint(IPAddress.Any, ListenPort);

		public event EventHandler<TalvoraFoundEventArgs> TalvoraFound;

		public async Task<IReadOnlyList<TalvoraInformation>> SearchAsync(SearchOption option = null)
		{
			var listenTask = ListenAsync(option);
			var sendTask = SendAsync();
			try
			{
				// Errors from either task are swallowed here, but awaiting listenTask below
				// rethrows a listen failure, so only send failures are hidden.
				await Task.WhenAll(listenTask, sendTask).ConfigureAwait(false);
			}
			catch (Exception)
			{
				// ignore
			}
			return (await listenTask)
				.OrderBy(talvora => talvora.Name)
				.ToList();
		}

		private async Task SendAsync()
		{
			using (var sender = new UdpClient
			{
				EnableBroadcast = true
			})
			{
				var broadcastAddress = IPAddressUtility.GetLocalBroadcastAddress().ToString();
				await sender.SendAsync(BufferMessage, BufferMessage.Length, broadcastAddress, SendPort).ConfigureAwait(false);
			}
		}

		private async Task<IReadOnlyList<TalvoraInformation>> ListenAsync(SearchOption option = null)
		{
			var results = new List<TalvoraInformation>();
			


			using (var receiver = new UdpClient(ListenEndPoint)
			{
				EnableBroadcast = true
			})
			{
				// The one-second wait restarts for every datagram, so the loop ends only after a
				// full second with no reply.
				while (true)
				{
					var receiveTask = receiver.ReceiveAsync();
					if (await Timeout(receiveTask, TimeoutMilliseconds).ConfigureAwait(false))
						break;
					var received = await receiveTask.ConfigureAwait(false);
					var message = Encoding.ASCII.GetString(received.Buffer);
					// Replies with fewer than three colons are skipped, which guarantees
					// TalvoraInformation can read indexes 1 to 3.
					if (message.Split(':').Length < 4)
						continue;
					var talvora = new TalvoraInformation(message, received.RemoteEndPoint.Address);
					if (IsFiltered(talvora.ModelCode, option))
						continue;
					results.Add(talvora);
					TalvoraFound?.Invoke(this, new TalvoraFoundEventArgs(talvora));
				}
				return results;
			}
		}
		private static async Task<bool> Timeout(Task task, int milliseconds)
		{
			var delayTask = Task.Delay(milliseconds);
			var completed = await Task.WhenAny(task, delayTask).ConfigureAwait(false);
			// True means the delay won, which is a timeout.
			return delayTask == completed;
		}
		/// <summary>
		/// Excluded is checked first, so a code in both sets is dropped. An empty Exclusive set
		/// allows every code, while {"N125"} keeps only N125 replies.
		/// </summary>
		private static bool IsFiltered(string modelCode, SearchOption option = null)
		{
			if (option != null)
			{
				if (option.Excluded.Contains(modelCode))
					return true;
				if (option.Exclusive.Count > 0 && !option.Exclusive.Contains(modelCode))
					return true;
			}
			return false;
		}
	}
}
