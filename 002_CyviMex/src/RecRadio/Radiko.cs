using CyviMex.Radio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyviMex.RecRadio
{
    /// <summary>
    /// radiko のライブ録音と、録音に使う radiko の認証（プレミアム会員ログイン・プレーヤーの認証キー・トークン）。
    /// 認証は RadikoInfo が行う。
    /// </summary>
    class Radiko : HlsRecorder
    {
        private readonly RadikoInfo radiko = new RadikoInfo();
        private bool isLoggedIn = false;

        /// <summary>
        /// ライブ録音。user と pass があればプレミアム会員としてログインし、エリア外の局も録る。
        /// </summary>
        public void Rec(string channel, string title, string filename, string user, string pass, string pfm = "")
        {
            if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
            {
                isLoggedIn = Login(user, pass);
                if (!isLoggedIn)
                {
                    Console.WriteLine("radiko.jpプレミアムアカウントのログインに失敗しました。");
                }
            }
            RecLoop(channel, title, filename, pfm);
        }

        /// <summary>
        /// 録り直しのたびに認証し直して、局のストリームを選ぶ（ログインしていればエリアフリーのもの）。
        /// </summary>
        protected override string[] GetStream(string channel)
        {
            List<Dictionary<string, string>> urls = radiko.getHlsUrlTaskAsync(channel).Result;
            Dictionary<string, string> stream = urls.FirstOrDefault(u => u["areafree"] == (isLoggedIn ? "1" : "0")) ?? urls.FirstOrDefault();
            if (stream == null || string.IsNullOrEmpty(stream["url"]) || string.IsNullOrEmpty(stream["token"]))
            {
                return null;
            }
            return new[] { stream["url"], "-headers \"X-Radiko-AuthToken: " + stream["token"] + "\"" };
        }

        /// <summary>
        /// Program が呼ぶ名前（ほかの録音は RecStop）
        /// </summary>
        public void StopRec()
        {
            RecStop();
        }

        public bool Login(string user, string pass)
        {
            return radiko.Login(user, pass);
        }

        public bool getRadikoPlayer(string radikoPlayerPath)
        {
            return radiko.getRadikoPlayer(radikoPlayerPath);
        }

        public bool getAuthkey(string authkeyPath, string options)
        {
            return radiko.getAuthkey(authkeyPath, options);
        }

        public string getAuth(string authkeyPath)
        {
            return radiko.getAuth(authkeyPath);
        }
    }
}
