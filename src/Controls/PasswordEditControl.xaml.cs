/*
 * Changes the user's password from a child window. After validating the new and confirmation
 * fields, it sends a PUT to the server's cloud/json/user endpoint with the login and the hashed
 * old password in the query string and the new password in a JSON body. The request runs as a
 * chain of callbacks: ChangePassword, SendRequest, then GetResponse, with RequestState carried
 * between them. UI changes from these callbacks go through Dispatcher.BeginInvoke. On success a
 * message box is shown, and closing it reloads index.html in the same language.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using CameraView.Localization;
using BrirarelLib;
using BrirarelLib.Utils;

namespace CameraView.Controls
{
    /// <summary>
    /// Carries the request and the new password from ChangePassword through both asynchronous
    /// callbacks.
    /// </summary>
    public class RequestState
    {
        public HttpWebRequest Request;
        public string Password;
    }

    public partial class PasswordEditControl : ChildWindow
    {
        public PasswordEditControl()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string error;
            if (!ValidateNewPassword(out error))
            {
                ShowError(error);
                return;
            }
            ChangePassword();
        }

        public bool ValidateNewPassword(out string message)
        {
            if (String.IsNullOrEmpty(PbNew.Password))
            {
                message = Localization.Localization.EmptyPassword;
                return false;
            }

            // Emptiness is checked first, so two empty fields report EmptyPassword rather than a
            // mismatch.
            if (PbNew.Password != PbConfirm.Password)
            {
                message = Localization.Localization.MismatchPasswords;
                return false;
            }

            message = String.Empty;
            return true;
        }

        private void ShowError(string error)
        {
            // Queued on the dispatcher so it can be called from the web response callbacks.
            Dispatcher.BeginInvoke(() =>
            {
                TbError.Text = error;
                TbError.Visibility = Visibility.Visible;
            });
        }

        private void ChangePassword()
        {
            var webRequest = (HttpWebRequest)WebRequestFactory.Create(String.Format("{0}/cloud/json/user?{1}", GetServerUri(), GetCredentials()));
            webRequest.Method = "PUT";

            var requestState = new RequestState { Password = PbNew.Password, Request = webRequest };
            // Continues in SendRequest once the request stream is available.
            webRequest.BeginGetRequestStream(SendRequest, requestState);
        }

        private void SendRequest(IAsyncResult result)
        {
            var state = (RequestState)result.AsyncState;
            // Backslashes are escaped before quotes so the added backslashes are not doubled: a"b
            // becomes {"password": "a\"b"}. The doubled braces in the format string produce
            // literal braces.
            String data = string.Format("{{ \"password\": \"{0}\"}}", state.Password.Replace("\\", "\\\\").Replace("\"", "\\\""));

            // Disposing the writer closes the request stream, which has to happen before the
            // response is requested.
            using (StreamWriter sw = new StreamWriter(state.Request.EndGetRequestStream(result)))
                sw.Write(data);

            state.Request.BeginGetResponse(GetResponse, state);
        }

        private void GetResponse(IAsyncResult result)
        {
            var requestState = (RequestState)result.AsyncState;
            WebResponse response;
            // Network and HTTP errors surface here as exceptions; they are logged and reported
            // with a generic message.
            try
            { response = requestState.Request.EndGetResponse(result); }
            catch (Exception exception)
            {
                SLogger.LogException(exception);
                ShowError(Localization.Localization.PasswordChangeFailed);
                return;
            }
            using (Stream content = response.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(content))
                {
                    var outMessage = reader.ReadToEnd();

                    // The body is searched as text rather than parsed, so only the exact form
                    // "isSuccess":true without spaces counts. A body matching neither form is
                    // shown as the error text.
                    if (outMessage.Contains("\"isSuccess\":true"))
                    {
                        ShowAndQuit();
                        return;
                    }

                    if (outMessage.Contains("\"isSuccess\":false"))
                    {
                        ShowError(Localization.Localization.PasswordChangeFailed);
                        return;
                    }

                    ShowError(outMessage);
                }
            }
        }

        /// <summary>
        /// The host and port come from the page's own address, and a port query parameter always
        /// overrides the port. For example, a page on port 8080 with port=9000 in the query
        /// connects to port 9000.
        /// </summary>
        private string GetServerUri()
        {
            var domainToConnect = HtmlPage.Document.DocumentUri.Host;
            var portToConnect = HtmlPage.Document.DocumentUri.Port.ToString(CultureInfo.InvariantCulture);

            // A page served from a host talks to that host alone; only a page opened from a local
            // folder takes the server from the query string.
            if (HtmlPage.Document.QueryString.ContainsKey("server") && HtmlPage.Document.DocumentUri.IsFile)
                domainToConnect = HtmlPage.Document.QueryString["server"];

            if (HtmlPage.Document.QueryString.ContainsKey("port"))
                portToConnect = HtmlPage.Document.QueryString["port"];

            var scheme = HtmlPage.Document.DocumentUri.Scheme;
            if (string.IsNullOrEmpty(scheme) || scheme == "file") //если запущено из локальной папки без веб-сервера
                scheme = "http";
            return string.Format("{2}://{0}:{1}", domainToConnect, portToConnect, scheme);
        }

        private string GetCredentials()
        {
            // The stored login must have the form user@domain; without an '@', index 1 is out of
            // range and throws.
            string login = ApplicationState.Settings["login"].ToString();
            string domain = login.Split('@')[1];
            string user = login.Split('@')[0];
            
            // The old password is not sent as typed but as the McMD5 FingerPrint of its UTF-8
            // bytes.
            string pass = new McMD5 {ValueAsByte = Encoding.UTF8.GetBytes(PbOld.Password)}.FingerPrint;
            return string.Format("login={0}&domain={1}&password={2}", user, domain, pass);
        }

        private void ShowAndQuit()
        {
            Dispatcher.BeginInvoke(() =>
                                       {
                                           // Hides this window instead of closing it; the page
                                           // reload that follows closing the message box replaces
                                           // it.
                                           Visibility = Visibility.Collapsed;
                                           var mBox = new McMessageBox(Localization.Localization.PasswordChanged);
                                           mBox.Show();
                                           mBox.Closed += mBox_Closed;
                                       });
        }

        void mBox_Closed(object sender, System.EventArgs e)
        {
            // Carries the current lang query parameter over to the reloaded page. A navigation
            // failure is only logged.
            var language = "";
            if (HtmlPage.Document.QueryString.ContainsKey("lang"))
                language = "?lang=" + HtmlPage.Document.QueryString["lang"];
            var url = new Uri("index.html" + language, UriKind.Relative);
            try
            { HtmlPage.Window.Navigate(url); }
            catch (Exception exception)
            { SLogger.LogException(exception); }
        }
    }
}
