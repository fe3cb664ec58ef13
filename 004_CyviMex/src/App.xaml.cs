using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace CyviMex.UI
{
    /// <summary>
    /// アプリケーション。1つだけ起動し、2つ目の起動は引数を1つ目に渡して終了する
    /// （再生予約のタスクは "page … station … action play" を付けて起動する）。
    /// </summary>
    public partial class App : Application
    {
        private const string InstanceName = "VelnoMex.CyviMex";

        /// <summary>
        /// 後から起動されたプロセスの引数（実行ファイル名を除く）
        /// </summary>
        public static event Action<string[]> ArgsReceived;

        private static Mutex instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            instanceMutex = new Mutex(true, InstanceName, out createdNew);
            if (!createdNew)
            {
                SendArgsToFirstInstance(e.Args);
                Shutdown();
                return;
            }
            base.OnStartup(e);
            StartArgsServer();
            new MainWindow().Show();
        }

        /// <summary>
        /// 引数を1行ずつ名前付きパイプで先に起動したプロセスへ送る
        /// </summary>
        private static void SendArgsToFirstInstance(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.Write(string.Join("\n", args));
                    }
                }
            }
            catch (Exception ex)
            {
                CyviMex.Common.ErrorLogs.Write(ex, "App.SendArgsToFirstInstance");
            }
        }

        /// <summary>
        /// 2つ目以降の起動から引数を受け取り、UI スレッドで ArgsReceived を起こす
        /// </summary>
        private void StartArgsServer()
        {
            var thread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (var server = new NamedPipeServerStream(InstanceName, PipeDirection.In))
                        {
                            server.WaitForConnection();
                            string text;
                            using (var reader = new StreamReader(server))
                            {
                                text = reader.ReadToEnd();
                            }
                            string[] args = text.Length == 0 ? new string[0] : text.Split('\n');
                            Dispatcher.BeginInvoke((Action)(() => ArgsReceived?.Invoke(args)));
                        }
                    }
                    catch (Exception ex)
                    {
                        CyviMex.Common.ErrorLogs.Write(ex, "App.StartArgsServer");
                        Thread.Sleep(1000);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
