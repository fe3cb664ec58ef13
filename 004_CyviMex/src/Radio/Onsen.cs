/*
 * Downloads a JSON program list from a web API and turns it into OnsenProgram items, keeping only
 * programs with a qualifying free episode. GetProgramAsync wraps the blocking GetProgram in
 * Task.Run. For each program, the first content entry whose premium flag reads "false" replaces
 * the update date, stream URL and image, and adds its episode title. Any exception shows an error
 * message and ends parsing, and the list gathered so far is returned. Play starts a stream the
 * same way as the station player.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

using System.Windows.Controls;

using System.Threading.Tasks;                                // 非同期

using Newtonsoft.Json;

using CyviMex;
using CyviMex.Common;

namespace CyviMex.Radio
{
    /// <summary>
    /// オンエアエリアクラス
    /// </summary>
    class Onsen
    {
        public static string imageUrl = "http://www.onsen.ag/common/img/head/logo.png";
        public static string homeUrl = "http://www.onsen.ag/";

        /// <summary>
        /// オンエアー番組情報の取得
        /// </summary>
        /// <returns></returns>
        public async Task<List<OnsenProgram>> GetProgramAsync()
        {
            // Task.Run moves the blocking download and JSON parsing off the calling thread.
            List<OnsenProgram> _ret = await Task.Run(() =>
            {
                return GetProgram();
            });
            return _ret;

        }

        /// <summary>
        /// オンエアー番組情報の取得
        /// </summary>
        /// <returns></returns>
        public List<OnsenProgram> GetProgram()
        {
            // Programs are added one by one, so after an exception the caller still receives those
            // added before it.
            List<OnsenProgram> retList = new List<OnsenProgram>();
            string url = "https://www.onsen.ag/web_api/programs/";
            try
            {
                using (var stream = new WebClient())
                {
                    stream.Encoding = Encoding.UTF8;
                    // The response must be a JSON array at top level; otherwise JArray.Parse
                    // throws and the catch below handles it.
                    var result = Newtonsoft.Json.Linq.JArray.Parse(stream.DownloadString(url));
                    foreach (var value in result)
                    {
                        OnsenProgram program = new OnsenProgram();

                        // The JToken indexer gives null for a missing key; a value that is an
                        // object or array rather than a scalar makes the cast throw, which ends
                        // the whole loop.
                        var id = (Newtonsoft.Json.Linq.JValue)value["id"];
                        var title = (Newtonsoft.Json.Linq.JValue)value["title"];
                        // Yields null if an entry has no "image" object or no "url" in it.
                        var image = (Newtonsoft.Json.Linq.JValue)value.SelectToken("image.url");
                        var updated = (Newtonsoft.Json.Linq.JValue)value["updated"];
                        var display = (Newtonsoft.Json.Linq.JValue)value["display"];
                        var contents = (Newtonsoft.Json.Linq.JArray)value["contents"];

                        // A JSON null yields a null Value, leaving the property null.
                        if (id.Value != null) program.id = id.Value.ToString();
                        if (title.Value != null) program.title = title.Value.ToString();
                        if (image != null && image.Value != null) program.image = image.Value.ToString();
                        if (updated.Value != null) program.update = updated.Value.ToString();

                        // display becomes true only when a qualifying content entry has a title
                        // key.
                        program.display = false;

                        // 放送していない場合表示しない。
                        foreach (var value2 in contents)
                        {
                            // Contents are scanned in array order; entries without a premium key
                            // are skipped.
                            var premium = (Newtonsoft.Json.Linq.JValue)value2["premium"];
                            if (premium != null)
                            {
                                // Comparing the lower-cased text accepts both a JSON boolean
                                // false, whose text is "False", and the string "false".
                                if (premium.Value.ToString().ToLower() == "false")
                                {
                                    // 更新日時を最新話の配信日時に合わせる
                                    var delivery = (Newtonsoft.Json.Linq.JValue)value2["delivery_date"];
                                    if (delivery != null)
                                    {
                                        if (delivery.Value != null && !string.IsNullOrEmpty(delivery.Value.ToString()))
                                        {
                                            // The episode's delivery date overrides the
                                            // program-level updated value read above.
                                            program.update = delivery.Value.ToString();
                                        }
                                    }

                                    var title1 = (Newtonsoft.Json.Linq.JValue)value2["title"];
                                    if (title1 != null)
                                    {
                                        if (!string.IsNullOrEmpty(title1.Value.ToString()))
                                        {
                                            // For example, title "A" with episode title "B"
                                            // becomes "A 【B】"; an empty episode title leaves the
                                            // title unchanged, but the program is still displayed.
                                            program.title = program.title + " 【" + title1.Value.ToString() + "】";
                                        }
                                        // Display depends on the title key being present, not on
                                        // streaming_url, so a listed program can have a null url.
                                        program.display = true;
                                    }

                                    // 配信URLを書き換える
                                    var contentUrl = (Newtonsoft.Json.Linq.JValue)value2["streaming_url"];
                                    if (contentUrl != null)
                                    {
                                        if (contentUrl.Value != null && !string.IsNullOrEmpty(contentUrl.Value.ToString()))
                                        {
                                            // url is set only here; programs without a stream URL
                                            // keep null.
                                            program.url = contentUrl.Value.ToString();
                                        }
                                    }

                                    // 画像URLを書き換える
                                    var contentImage = (Newtonsoft.Json.Linq.JValue)value2["poster_image_url"];
                                    if (contentImage != null)
                                    {
                                        if (contentImage.Value != null && !string.IsNullOrEmpty(contentImage.Value.ToString()))
                                        {
                                            // A non-empty poster image replaces the image taken
                                            // from image.url.
                                            program.image = contentImage.Value.ToString();
                                        }
                                    }
                                    // Only the first free episode is used; later contents are
                                    // ignored.
                                    break;
                                }
                            }
                        }
                        if (program.display) retList.Add(program);
                    }
                }
            }
            catch (Exception ce)
            {
                // The exception is not rethrown; the caller gets whatever retList holds.
                ErrorMessage.Show("情報が正しく取得できませんでした。\n当ソフトウェアがインターネット通信が可能な状態かご確認ください。: Onsen.GetProgram");
            }

            return retList;
        }

        /// <summary>
        /// Same setup as the station player: with Manual behaviour the returned element must be
        /// stopped by the caller.
        /// </summary>
        public MediaElement Play(string id, double volume)
        {
            MediaElement mediaPlayer = new MediaElement();
            mediaPlayer.Source = new Uri(id);
            mediaPlayer.LoadedBehavior = MediaState.Manual;
            mediaPlayer.UnloadedBehavior = MediaState.Manual;
            mediaPlayer.Volume = volume;
            mediaPlayer.Play();
            return mediaPlayer;
        }
    }

    /// <summary>
    /// GetProgram fills id, title, url, image, update and display; it leaves the other properties
    /// at their defaults.
    /// </summary>
    class OnsenProgram
    {

        public string id { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public string image { get; set; }
        public string link { get; set; }
        public string programTag { get; set; }
        public string actorTag { get; set; }
        public string personalities { get; set; }
        public string update { get; set; }
        public bool display { get; set; }
        public bool is_app { get; set; }

        public string wday { get; set; }
        public bool is_list { get; set; }
        public bool is_new { get; set; }
    }
}
