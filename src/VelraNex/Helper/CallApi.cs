/*
 * Sends a form-encoded POST to one URL, keeps the UTF-8 decoded response body in a public field,
 * then notifies subscribers. The constructor only stores the URL and fields. DoCallPostAsync does
 * the whole request on the calling thread and blocks until it finishes, so a ResultEvent handler
 * reading _resultString sees this call's outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace VelraNex.Helper
{
    /// <summary>
    /// 패치 API POST 호출. ResultEvent는 DoCallPostAsync가 끝나기 전에 발생한다.
    /// </summary>
    public class CallApi
    {
        public event Action ResultEvent;

        //응답 본문, 실패 시 "-1"
        public string _resultString;

        private string _url;
        private Dictionary<string, string> _param;

        public CallApi(string url, Dictionary<string, string> param)
        {
            _url = url;
            _param = param;
        }

        public void DoCallPostAsync()
        {
            try
            {
                NameValueCollection values = new NameValueCollection();
                // Each dictionary entry becomes one form field, which WebClient.UploadValues
                // encodes as a URL-encoded body, for example ServiceID=810&Version=1.0.0.
                foreach (KeyValuePair<string, string> pair in _param)
                {
                    values.Add(pair.Key, pair.Value);
                }

                using (WebClient webClient = new WebClient())
                {
                    _resultString = Encoding.UTF8.GetString(webClient.UploadValues(_url, "POST", values));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Any exception from building or sending the request, such as a refused connection
                // or an HTTP error status, ends here.
                _resultString = "-1";
            }

            if (ResultEvent != null)
                ResultEvent();
        }
    }
}
