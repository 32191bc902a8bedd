// Stand-in for the maker's fork of the Telepathy TCP client: a real TCP client with length-prefixed frames
// ([int32 big-endian length][byte pipe][payload]); frames the server marks as view messages (pipe 1) go to
// OnDataVisitorsView through TickViewMessages, the others to OnData through Tick. Connect takes the fork's third
// argument, called when the main receive pipe overflowed and was cleared.
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

namespace Telepathy
{
    public class Client
    {
        public const byte MainPipe = 0, ViewPipe = 1;
        public const int MaxQueuedMessages = 10000;

        enum EventType { Connected, Data, Disconnected }

        public readonly int MaxMessageSize;
        public int ReceiveTimeout = 0;
        public int SendTimeout = 5000;
        public Action OnConnected;
        public Action<ArraySegment<byte>> OnData;
        public Action<ArraySegment<byte>> OnDataVisitorsView;
        public Action OnDisconnected;

        readonly ConcurrentQueue<(EventType type, byte[] data)> _main = new ConcurrentQueue<(EventType, byte[])>();
        readonly ConcurrentQueue<byte[]> _view = new ConcurrentQueue<byte[]>();
        readonly object _sendLock = new object();
        TcpClient _tcp;
        NetworkStream _stream;
        Action _onMainPipeCleared;
        volatile bool _connected, _connecting, _pipeCleared;

        public Client(int MaxMessageSize) { this.MaxMessageSize = MaxMessageSize; }

        public bool Connected => _connected;
        public bool Connecting => _connecting;

        public void Connect(string ip, int port, Action onMainPipeCleared)
        {
            if (_connecting || _connected) return;
            _onMainPipeCleared = onMainPipeCleared;
            _connecting = true;
            var thread = new Thread(() => Run(ip, port)) { IsBackground = true, Name = "Telepathy client" };
            thread.Start();
        }

        void Run(string ip, int port)
        {
            var tcp = new TcpClient { NoDelay = true, ReceiveTimeout = ReceiveTimeout, SendTimeout = SendTimeout };
            try
            {
                tcp.Connect(ip, port);
                _tcp = tcp;
                _stream = tcp.GetStream();
                _connected = true;
                _connecting = false;
                _main.Enqueue((EventType.Connected, null));
                var header = new byte[5];
                while (true)
                {
                    if (!ReadExactly(_stream, header, 5)) break;
                    int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                    if (length < 0 || length > MaxMessageSize) break;
                    var payload = new byte[length];
                    if (!ReadExactly(_stream, payload, length)) break;
                    if (header[4] == ViewPipe) _view.Enqueue(payload);
                    else
                    {
                        if (_main.Count >= MaxQueuedMessages)
                        {
                            _main.Clear();
                            _pipeCleared = true;
                        }
                        _main.Enqueue((EventType.Data, payload));
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // the end of a connection, whoever closed it, or of a failed attempt: both are told as Disconnected
                _connected = false;
                _connecting = false;
                tcp.Close();
                _main.Enqueue((EventType.Disconnected, null));
            }
        }

        static bool ReadExactly(NetworkStream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        public bool Send(ArraySegment<byte> message)
        {
            if (!_connected || message.Count > MaxMessageSize) return false;
            var frame = new byte[message.Count + 5];
            frame[0] = (byte)(message.Count >> 24); frame[1] = (byte)(message.Count >> 16); frame[2] = (byte)(message.Count >> 8); frame[3] = (byte)message.Count;
            frame[4] = MainPipe;
            Buffer.BlockCopy(message.Array, message.Offset, frame, 5, message.Count);
            try
            {
                // The frame is written on the calling thread while it holds a lock, so a slow peer
                // can block the caller for up to SendTimeout. The Telepathy client instead puts
                // the message in a queue for its own send thread and returns at once.
                lock (_sendLock) _stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                _tcp?.Close();
                return false;
            }
        }

        /// <summary>Hands the queued connect, data and disconnect events of the main pipe to the callbacks; returns how many are left.</summary>
        public int Tick(int processLimit)
        {
            if (_pipeCleared)
            {
                _pipeCleared = false;
                _onMainPipeCleared?.Invoke();
            }
            for (int i = 0; i < processLimit && _main.TryDequeue(out var item); i++)
            {
                switch (item.type)
                {
                    case EventType.Connected: OnConnected?.Invoke(); break;
                    case EventType.Data: OnData?.Invoke(new ArraySegment<byte>(item.data)); break;
                    case EventType.Disconnected: OnDisconnected?.Invoke(); break;
                }
            }
            return _main.Count;
        }

        public int TickViewMessages(int processLimit)
        {
            for (int i = 0; i < processLimit && _view.TryDequeue(out byte[] data); i++)
                OnDataVisitorsView?.Invoke(new ArraySegment<byte>(data));
            return _view.Count;
        }

        public void Disconnect()
        {
            _tcp?.Close();
            _connected = false;
        }
    }
}
