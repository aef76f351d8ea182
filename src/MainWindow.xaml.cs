/*
 * Looks up a number typed into the tt box and lists the results in lbox, using the Enter key or
 * Button4. GetResponse first requests a session page and fetches the results page only when that
 * request returns OK. The page text is then split into <dt>/<dd> pairs with regexes.
 * ReplaceHtmlTag strips the markup from each pair to give one list row. The selected rows, or all
 * of them, can be copied to the clipboard. ImageExtensions downloads a URL into a
 * System.Drawing.Image and returns null on failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace 商品查询
{
    public static class ImageExtensions
    {
        /// <summary>
        /// 从Web URL获取Image
        /// </summary>
        public static System.Drawing.Image GetImageFromNet(this string url, Action<System.Net.WebRequest> requestAction = null, Func<System.Net.WebResponse, System.Drawing.Image> responseFunc = null)
        {
            // The string is parsed into a Uri before the other overload's try block, so a
            // malformed string throws UriFormatException to the caller instead of returning null.
            return GetImageFromNet(new Uri(url), requestAction, responseFunc);
        }

        /// <summary>
        /// 从Web URL获取Image
        /// </summary>
        public static System.Drawing.Image GetImageFromNet(this Uri url, Action<System.Net.WebRequest> requestAction = null, Func<System.Net.WebResponse, System.Drawing.Image> responseFunc = null)
        {
            try
            {
                var req = System.Net.WebRequest.Create(url);
                // requestAction runs before GetResponse, so it can still set headers, timeouts or
                // credentials on the request.
                if (requestAction != null)
                {
                    requestAction(req);
                }
                // The response is disposed as soon as responseFunc returns, so responseFunc must
                // finish reading the stream first. Without one, the image is read from a copy in
                // memory, as an Image needs its stream open for its whole life.
                using (var res = req.GetResponse())
                {
                    if (responseFunc != null)
                    {
                        return responseFunc(res);
                    }
                    else
                    {
                        var ms = new System.IO.MemoryStream();
                        res.GetResponseStream().CopyTo(ms);
                        // CopyTo leaves the position at the end of the stream, so FromStream would
                        // find no data without this reset.
                        ms.Position = 0;
                        return System.Drawing.Image.FromStream(ms);
                    }
                }
            }
            catch
            {
                // Any failure returns null instead of throwing, including network errors, data
                // that is not an image, or an exception from responseFunc.
                return null;
            }
        }
    }

}
namespace 商品查询
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // Environment.Exit ends the whole process with code 0 rather than only closing this
            // window.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化窗口
        /// </summary>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            // The window is only ever set to Maximized here; pressing the button again leaves it
            // maximized.
            this.WindowState = WindowState.Maximized;
        }
        /// <summary>
        /// 拖动窗口
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list is cleared before the input is checked, so text that is not a number
                // leaves the list empty.
                lbox.Items.Clear();

                long k = 0;
                string content = "";
                // Only text that parses as a long is sent. The original text is sent as typed, so
                // "0123" keeps its leading zero, while "12-3" makes the method return.
                if (long.TryParse(tt.Text, out k))
                {
                    content = GetResponse(tt.Text);
                }
                else
                {
                    return;
                }
                // The lazy ".*?" makes each match stop at the first closing tag instead of running
                // on to the last one in the page.
                string n = "<dt>.*?</dt>";
                string s = "<dd>.*?</dd>";

                Regex r1 = new Regex(n);
                Regex r2 = new Regex(s);

                MatchCollection mc1 = r1.Matches(content);
                MatchCollection mc2 = r2.Matches(content);

                // The i-th <dt> is paired with the i-th <dd> by position. For example,
                // "<dt>名称</dt>" and "<dd>a b</dd>" become "名称ab". If there are fewer <dd> matches,
                // the index throws and the rows already added stay.
                for (int i = 0; i < mc1.Count; i++)
                {
                    lbox.Items.Add(ReplaceHtmlTag(mc1[i].Groups[0].Value + mc2[i].Groups[0].Value).Replace(" ", ""));
                }
            }
            catch
            {

            }
        }

        public string GetResponse(string key = "06944127305584")
        {
            try
            {

                // The client's default handler keeps cookies, so any cookie set by the session
                // request is sent with the search request.
                using (var client = new HttpClient())
                {

                    client.DefaultRequestHeaders.Referrer = new Uri("http://www.gds.org.cn/");

                    // .Result blocks the calling UI thread for both requests.
                    string statusCode = client.GetAsync("http://search.anccnet.com/writeSession.aspx?responseResult=check_ok").Result.StatusCode.ToString();
                    if (statusCode == "OK")
                    {
                        string content = client.GetAsync(string.Format("http://search.anccnet.com/searchResult2.aspx?keyword={0}", key)).Result.Content.ReadAsStringAsync().Result;
                        // Line breaks are removed because "." in the <dt>/<dd> patterns does not match
                        // a newline. A tag pair split over lines would otherwise be missed. Both
                        // "\r\n" and a lone "\n" are removed.
                        return content.Replace("\r\n", "").Replace("\n", "");
                    }
                    // A status other than OK gives an empty string, which matches nothing and
                    // leaves the list empty.
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>  
        /// 去除HTML标记  
        /// </summary>  
        /// <param name="html">带有HTML标记的字符串</param>  
        /// <param name="length">长度 0=不限长度</param>  
        private static string ReplaceHtmlTag(string html, int length = 0)
        {
            // strText is declared outside the try so the catch can return whatever was stripped
            // before the failure.
            string strText = "";
            try
            {
                //去掉html标记
                strText = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", "");
                // Entities are dropped, not decoded, so "&amp;" vanishes instead of becoming "&".
                strText = System.Text.RegularExpressions.Regex.Replace(strText, "&[^;]+;", "");

                // A length of 0 means no limit. With length 3, "abcdef" becomes "abc".
                // Button4_Click passes no length.
                if (length > 0 && strText.Length > length)
                    return strText.Substring(0, length);
            }
            catch
            {
                return strText;
            }
            return strText;
        }



        private void tt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Enter takes the same path as the button, including its clearing of the list.
                    Button4_Click(sender, e);
                }
            }
            catch
            {

            }
        }

        private void FZCL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = "";
                foreach (string vv in lbox.SelectedItems)
                {
                    // Every row, the last one included, ends in "\r\n". No selection copies an
                    // empty string.
                    str += vv + "\r\n";
                }
                System.Windows.Clipboard.SetDataObject(str);
            }
            catch
            {

            }
        }

        private void QX_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = "";
                // All rows are copied, whatever the selection.
                foreach (string vv in lbox.Items)
                {
                    str += vv + "\r\n";
                }
                System.Windows.Clipboard.SetDataObject(str);
            }
            catch
            {

            }
        }
    }

}
