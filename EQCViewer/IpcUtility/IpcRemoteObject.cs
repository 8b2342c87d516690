/*
 * Marshaled by reference, so Args set through a proxy and calls to OnClientStarted run in the
 * process hosting the object. OnClientStarted raises ClientStarted for handlers registered there.
 * The null lifetime keeps the object from expiring between calls.
 */
using System;

namespace IpcUtility
{
    /// <summary>
    /// リモートオブジェクトの機能を提供するクラス
    /// </summary>
    internal class IpcRemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// 引数配列
        /// </summary>
        public string[] Args { get; set; }

        /// <summary>
        /// クライアント側に公開するイベント
        /// </summary>
        public event EventHandler ClientStarted;


        // 上記イベントの発行（私的に使用する場合は別名で）
        public void OnClientStarted()
        {
            ClientStarted?.Invoke(this, EventArgs.Empty);
        }

        public override object InitializeLifetimeService()
        {
            // 戻り値をnullにすると、期限切れしないリモートオブジェクトになる。
            return null;
        }
    }
}
