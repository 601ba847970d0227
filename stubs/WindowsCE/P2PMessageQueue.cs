// Stand-in for System.MessagingCE (OpenNETCF point-to-point message queues of Windows CE): P2PMessageQueue,
// Message and ReadWriteResult. Queues are kept by name inside this process; as on CE, a write with no open reader
// is refused (Disconnected) and a read waits for a message up to its timeout. The remote-monitoring agent
// (RemoteMonitorAgent.cs) starts with the first queue, as the device starts it before any program.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.MessagingCE
{
	public enum ReadWriteResult
	{
		OK,
		Disconnected,
		Timeout,
		BufferFail,
		InvalidHandle
	}

	public class Message
	{
		public Message() { }
		public Message(byte[] bytes, bool isAlert) { MsgContent = bytes; IsAlert = isAlert; }
		/// <summary>A message that also carries a progress percentage.</summary>
		public Message(int percent, byte[] bytes, bool isAlert) : this(bytes, isAlert) { Percent = percent; }
		public byte[] MsgContent { get; set; }
		public bool IsAlert { get; set; }
		public int Percent { get; set; }
	}

	public class P2PMessageQueue
	{
		private sealed class Queue
		{
			public readonly Queue<Message> Items = new Queue<Message>();
			public int Readers;
		}

		private const int INFINITE = -1;
		private static readonly Dictionary<string, Queue> s_queues = new Dictionary<string, Queue>();
		private readonly bool m_forReading;
		private Queue m_queue;

		static P2PMessageQueue() { RemoteMonitorAgent.Start(); }

		public P2PMessageQueue(bool forReading, string name)
		{
			m_forReading = forReading;
			lock (s_queues)
			{
				if (!s_queues.TryGetValue(name ?? "", out m_queue))
					s_queues[name ?? ""] = m_queue = new Queue();
				if (forReading) m_queue.Readers++;
			}
		}

		public ReadWriteResult Send(Message msg) { return Send(msg, INFINITE); }

		public ReadWriteResult Send(Message msg, int timeout)
		{
			Queue q = m_queue;
			if (q == null || m_forReading) return ReadWriteResult.InvalidHandle;
			lock (s_queues)
			{
				if (q.Readers == 0) return ReadWriteResult.Disconnected;
				q.Items.Enqueue(new Message(msg.Percent, (byte[])msg.MsgContent?.Clone() ?? new byte[0], msg.IsAlert));
				Monitor.PulseAll(s_queues);
			}
			return ReadWriteResult.OK;
		}

		public ReadWriteResult Receive(Message msg, int timeout)
		{
			Queue q = m_queue;
			if (q == null || !m_forReading) return ReadWriteResult.InvalidHandle;
			int end = Environment.TickCount + timeout;
			lock (s_queues)
			{
				while (q.Items.Count == 0)
				{
					if (m_queue == null) return ReadWriteResult.InvalidHandle;
					int left = timeout == INFINITE ? Timeout.Infinite : end - Environment.TickCount;
					if (timeout != INFINITE && left <= 0) return ReadWriteResult.Timeout;
					Monitor.Wait(s_queues, left);
				}
				Message m = q.Items.Dequeue();
				msg.MsgContent = m.MsgContent;
				msg.IsAlert = m.IsAlert;
				msg.Percent = m.Percent;
			}
			return ReadWriteResult.OK;
		}

		public void Close()
		{
			lock (s_queues)
			{
				if (m_queue != null && m_forReading) m_queue.Readers--;
				m_queue = null;
				Monitor.PulseAll(s_queues);
			}
		}
	}
}
