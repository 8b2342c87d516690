/*
 * Lets the first process started with a given GUID act as the server for later starts, using .NET
 * Remoting over a named IPC channel. Connect tries to register a server channel under the GUID and
 * publish an IpcRemoteObject. If that throws, it registers a client channel, gets a proxy to the
 * first process's object, stores this process's command line in Args and calls OnClientStarted.
 * The server reads those Args through ReceiveArgs. Dispose releases whichever object and channel
 * were registered.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Threading;

namespace IpcUtility
{
    /// <summary>
    /// 多重起動を管理するクラス。
    /// 最初の起動がGUID名のIPCチャネルでリモートオブジェクトを公開するサーバーになり、
    /// 後の起動はクライアントとして自分の起動引数をサーバーに渡す。
    /// </summary>
    public class IpcManager : IDisposable
    {
        private const string OBJECT_URI = "IpcRemoteObject";

        private readonly string _portName;
        private IChannel _channel;
        private IpcRemoteObject _remoteObject;

        /// <summary>
        /// サーバー(最初の起動)ならtrue
        /// </summary>
        public bool IsServer { get; private set; }

        public IpcManager(string guid)
        {
            _portName = guid;
        }

        /// <summary>
        /// サーバーとして公開を試み、チャネルが使用中ならクライアントとして起動引数を渡す。
        /// サーバーでは、クライアントが起動するとcallbackをwindowのDispatcherで実行する。
        /// </summary>
        public void Connect(DispatcherObject window, Action callback)
        {
            try
            {
                // Port and channel name are both the GUID, so a second process cannot register the
                // same name. Any exception thrown in this block sends control to the client path.
                IpcServerChannel serverChannel = new IpcServerChannel(_portName, _portName);
                ChannelServices.RegisterChannel(serverChannel, false);
                _channel = serverChannel;

                _remoteObject = new IpcRemoteObject();
                // The remoting call runs off the UI thread, so BeginInvoke queues the callback on
                // the window's dispatcher without waiting for it.
                _remoteObject.ClientStarted += (sender, e) => window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, callback);
                RemotingServices.Marshal(_remoteObject, OBJECT_URI, typeof(IpcRemoteObject));
                IsServer = true;
            }
            catch (Exception)
            {
                // チャネルが使用中(Windows は RemotingException、Mono は InvalidOperationException)なので、
                // 既に起動しているサーバーへ引数を渡す
                IpcClientChannel clientChannel = new IpcClientChannel();
                ChannelServices.RegisterChannel(clientChannel, false);
                _channel = clientChannel;

                IpcRemoteObject remoteObject = (IpcRemoteObject)Activator.GetObject(typeof(IpcRemoteObject), "ipc://" + _portName + "/" + OBJECT_URI);
                remoteObject.Args = Environment.GetCommandLineArgs();
                remoteObject.OnClientStarted();
                IsServer = false;
            }
        }

        /// <summary>
        /// クライアントから受け取った起動引数
        /// </summary>
        public string[] ReceiveArgs()
        {
            // Usable only in the server, after a client has stored its Args; on a client,
            // _remoteObject is never set.
            return _remoteObject.Args;
        }

        public void Dispose()
        {
            if (_remoteObject != null)
            {
                RemotingServices.Disconnect(_remoteObject);
                _remoteObject = null;
            }
            if (_channel != null)
            {
                ChannelServices.UnregisterChannel(_channel);
                _channel = null;
            }
        }
    }
}
