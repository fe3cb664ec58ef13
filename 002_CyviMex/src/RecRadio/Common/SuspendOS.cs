/*
 * Puts the machine into a power state after a delay: Suspend blocks the calling thread, then calls
 * SetSuspendState.
 */
using System.Threading;
using System.Windows.Forms;

namespace CyviMex.RecRadio.Common
{
    class SuspendOS
    {

        /// <summary>
        /// スリープ
        /// </summary>
        /// <param name="sleep">スリープまでの時間[ms]</param>
        public static void Suspend(int sleep = 10000)
        {
            //指定した時間(10秒)待機
            Thread.Sleep(sleep);
            //スリープ状態にする
            SetSuspendState(PowerState.Suspend);
        }

        /// <summary>
        /// The last false leaves wake events enabled, so timers or devices can wake the machine
        /// again.
        /// </summary>
        public static void SetSuspendState(PowerState state)
        {
            //パワー状態を、スリープにする。
            //アプリケーションが他にプログラムを実行する権力を要望するように強制しない
            Application.SetSuspendState(state, false, false);

        }

    }
}
