/*
 * The login page sets the UI culture from the query string and takes credentials from its text
 * boxes or from query parameters. It then asks a new BrirarelManager to load the server
 * configuration. Host, port and scheme come from the page's own address, with some query-string
 * overrides. ConfigLoadedEvent shows the matching error label and, on success, stores the user
 * name and navigates to /MultiView. On one platform and browser pairing, extra KeyDown handlers
 * type characters into both boxes themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using CameraView.Controls;
using BrirarelLib;
using BrirarelLib.BrirarelManagerFiles;
using BrirarelLib.Utils;

namespace CameraView.Views
{ 
    public partial class Login : Page
    {
        public Login()
        {
            // The culture is set before InitializeComponent, so the controls built from the XAML
            // already see it.
            LoadCulture();

            InitializeComponent();

            var os = System.Environment.OSVersion.Platform.ToString();
            var browser = HtmlPage.BrowserInformation.ProductName;

            // When the platform and browser names contain these two strings, custom handlers write
            // typed characters into both boxes directly.
            if (os.ToLower().Contains("mac") && browser.ToLower().Contains("chrome"))
            {

                TbUsername.KeyDown += tbUserName_KeyDown;
                TbPassword.KeyDown += TbPassword_KeyDown;
            }

            // Enter in either box starts a login. On the special platform this handler runs after
            // the custom one, since handlers fire in subscription order.
            TbUsername.KeyDown += CheckDoLogin;
            TbPassword.KeyDown += CheckDoLogin;

            PlatformDependentCreator.Instance
                .GetRealization<LoginPageBehavours.LoginPageOrganizationBehaviour>()
                .Attach(OrganizationNameContainer);
        }

        private void CheckDoLogin(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
                DoLogin();
        }
        
        /// <summary>
        /// Shared by both custom key handlers: set on key down, and cleared only by a Shift release
        /// in LayoutRoot_OnKeyUp.
        /// </summary>
        private bool _isShiftDown = false;

        private void LoadCulture()
        {
            CultureInfo culture;

            if (HtmlPage.Document.QueryString.ContainsKey("lang"))
            {
                var lang = HtmlPage.Document.QueryString["lang"];
                // Any lang value other than "ru" becomes English, e.g. lang=de gives "en". With no
                // lang parameter at all, the page uses ru-RU.
                if (lang != "ru") lang = "en";

                culture = new CultureInfo(lang);
            }
            else
            {
                culture = new CultureInfo("ru-RU");
            }

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // Changes the short date pattern on the culture object just created, so it applies
            // wherever this thread formats short dates.
            Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern = "dd MMMMM yyyy";
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }

        /// <summary>
        /// Each default acts as a marker. An empty login means "use the text box", and an empty
        /// userType means "read the combo box". passwordHash " " means "hash the typed password".
        /// An empty hash passed from the query string is therefore used as it is.
        /// </summary>
        private void DoLogin(string login = "", string passwordHash = " ", string userType = "")
        {
            LiLoadingIndicator.Visibility = Visibility.Visible;
           
            var host = HtmlPage.Document.DocumentUri.Host;
            var port = HtmlPage.Document.DocumentUri.Port.ToString(CultureInfo.InvariantCulture);
            // An empty host, or one starting with "file", means the page was opened locally, so
            // localhost is used.
            if(host.Length == 0 || host.StartsWith("file")) host = "localhost";
            // Only a page whose path contains /web/ keeps its own port. For example, port 81 with
            // path /web/index.html stays 81, while /app.html switches to 8080.
            if (!HtmlPage.Document.DocumentUri.AbsolutePath.ToLower(CultureInfo.InvariantCulture).Contains("/web/"))
                port = "8080";

            // A page served from a host logs in to that host alone; only a page opened from a
            // local folder takes the server from the query string.
            if (HtmlPage.Document.QueryString.ContainsKey("server") && HtmlPage.Document.DocumentUri.IsFile)
                host = HtmlPage.Document.QueryString["server"];
            // A port parameter overrides both cases, unlike server, which is honoured only for
            // local files.
            if (HtmlPage.Document.QueryString.ContainsKey("port"))
                port = HtmlPage.Document.QueryString["port"];

            var scheme = HtmlPage.Document.DocumentUri.Scheme;
            // A page opened from a local file has the scheme "file", which becomes http.
            if(string.IsNullOrEmpty(scheme) || scheme == "file")
                scheme = "http";

            // Every attempt creates a fresh manager, stores it in ApplicationState and attaches
            // the handler to that instance.
            var mgr = PlatformDependentCreator.Instance.GetBrirarelManager();
            ApplicationState.Brirarel = mgr;
            mgr.ConfigLoadedEvent += mgr_ConfigLoadedEvent;
            // An empty password gives an empty string, not the hash of empty text.
            var hash = TbPassword.Password.Length > 0 ? Md5Hash(TbPassword.Password) : "";
            var userLogin = login.Length > 0 ? login : TbUsername.Text;
            var orgname = TbOrganizationName.Text;
            var passHash = passwordHash != " " ? passwordHash : hash;
            if (string.IsNullOrEmpty(userType))
            {
                // Index 1 selects Active Directory. For it, the hash is replaced by the password's
                // UTF-8 bytes in Base64, then URL-encoded. This runs only when no userType was
                // passed in, so the query-string path keeps its supplied hash.
                var isAd = UserTypeCb.SelectedIndex == 1;
                userType = isAd ? "ActiveDirectory" : "Internal";
                if (isAd)                
                    passHash = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(TbPassword.Password)));
                
            }
            mgr.GetConfigAsync(host, port, userLogin, orgname, passHash, ApplicationState.NetworkId, scheme, userType);
        }
        void mgr_ConfigLoadedEvent(object sender, ConfigLoadedEventArgs args)
        {
             // UI changes go through Dispatcher.BeginInvoke so they run on the UI thread,
             // whichever thread raises the event. At most one error label ends up visible, and
             // none on Ok.
             Dispatcher.BeginInvoke(
                 () =>
                     {
                         LiLoadingIndicator.Visibility = Visibility.Collapsed;
                         TbConnectionError.Visibility = args.Result == ConfigLoadedEventArgs.StatusResult.ConnectionError ? Visibility.Visible : Visibility.Collapsed;
                         TbIncorrectLogin.Visibility = args.Result == ConfigLoadedEventArgs.StatusResult.IncorrectLogin ? Visibility.Visible : Visibility.Collapsed;
                         TbMobileDenied.Visibility = args.Result == ConfigLoadedEventArgs.StatusResult.MobileAccessDenied ? Visibility.Visible : Visibility.Collapsed;
                         TbSessionLimitExcess.Visibility = args.Result == ConfigLoadedEventArgs.StatusResult.SessionLimitExcess ? Visibility.Visible : Visibility.Collapsed;
                         TbSessionTimePeriodBan.Visibility = args.Result == ConfigLoadedEventArgs.StatusResult.SessionTimePeriodBan ? Visibility.Visible : Visibility.Collapsed;
                     });
            
            // Checked outside the dispatched lambda, so a failed result returns at once while the
            // labels are still updated.
            if (args.Result != ConfigLoadedEventArgs.StatusResult.Ok) return;
           
            var uri = new Uri("/MultiView", UriKind.Relative);
            Dispatcher.BeginInvoke(() =>
            {
                // Stores the name typed in the box, which Page_Loaded uses to prefill it next
                // time.
                if(ApplicationState.Settings != null)
                    ApplicationState.Settings["login"] = TbUsername.Text;

                NavigationService.Navigate(uri);

            });
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (ApplicationState.Settings != null && ApplicationState.Settings.Contains("login"))
            {
                TbUsername.Text = ApplicationState.Settings["login"].ToString();
            }

            // When both login and password_hash are in the query string, login starts at once with
            // them, and usertype defaults to Internal.
            if (HtmlPage.Document.QueryString.ContainsKey("login") && HtmlPage.Document.QueryString.ContainsKey("password_hash"))
            {
                var login = HtmlPage.Document.QueryString["login"];
                var passHash = HtmlPage.Document.QueryString["password_hash"];
                var userType = "Internal";
                if (HtmlPage.Document.QueryString.ContainsKey("usertype"))
                    userType = HtmlPage.Document.QueryString["usertype"];

                DoLogin(login, passHash, userType);
            }
            else
            {
                // Otherwise any RelayState cookie is handed to WebRequestFactory. The plugin is
                // then focused first so the password box can take keyboard focus inside the page.
                var relaysState = GetRelayState();
                if (!string.IsNullOrEmpty(relaysState))
                    WebRequestFactory.RelayState = relaysState;
                
                HtmlPage.Plugin.Focus();
                
                TbPassword.UpdateLayout();                
                TbPassword.Focus();
            }
        }

        /// <summary>
        /// Each cookie is trimmed and split on its first '=' only, so a value containing '=' stays
        /// whole. The first cookie named RelayState wins, and null means there is none.
        /// </summary>
        private static string GetRelayState()
        {
            foreach (var cook in HtmlPage.Document.Cookies.Split(';'))
            {
                var kv = cook.Trim().Split(new[] {'='}, 2);
                if (kv.Length == 2 && kv[0] == "RelayState")
                    return kv[1];
            }
            return null;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text with McMD5 and returns its FingerPrint string.
        /// </summary>
        public static String Md5Hash(String str)
        {
            return new McMD5 {ValueAsByte = Encoding.UTF8.GetBytes(str)}.FingerPrint;
        }

        private void ChangeLanguage_OnLanguageChanged(object sender, EventArgs e)
        {
            ClChangeLanguage.SwitchToSelectedLanguage();
        }

        /// <summary>
        /// Only a Shift release clears the flag; other key releases leave it as it is.
        /// </summary>
        private void LayoutRoot_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Shift)
            {
                
                _isShiftDown = false;
            }
        }

        /// <summary>
        /// Marks every key handled first, so the box never inserts text itself and this code
        /// rebuilds it. A letter key gives lower case unless Shift is down, and D0–D9 give the
        /// digit. With Shift down, any non-letter key inserts nothing. Other keys insert an empty
        /// string but still remove the selection. Example: text "abc", caret at 1, key B without
        /// Shift gives "abbc" with the caret at 2.
        /// </summary>
        private void tbUserName_KeyDown(object sender, KeyEventArgs e)
        {
            _isShiftDown = Keyboard.Modifiers == ModifierKeys.Shift;
 
            e.Handled = true;
            var selectionIndex = TbUsername.SelectionStart;
            var selectionLength = TbUsername.SelectionLength;

            if (e.Key == Key.Shift)
            {
                _isShiftDown = true;
                return;
            }

            var key = e.Key.ToString();
            var newKey = "";
            if (key.Length == 1)
            {
                newKey = _isShiftDown ? key : key.ToLower();
            }
            else
            {
                if (_isShiftDown)
                    return;
            }

            if (key.Length == 2)
            {
                if (key.StartsWith("D"))
                    newKey = key.Substring(1);
            }

            var builder = new StringBuilder(TbUsername.Text);
            builder.Remove(selectionIndex, selectionLength);

            // insert new key at caret position
            builder.Insert(selectionIndex, newKey);
            TbUsername.Text = builder.ToString();
            TbUsername.SelectionStart = selectionIndex + 1;
        }

        /// <summary>
        /// Appends the character to the end of the password whatever the caret position, then
        /// selects the whole password. With Shift held on a non-letter key the method returns
        /// before setting Handled, so the box handles that key itself.
        /// </summary>
        private void TbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            _isShiftDown = Keyboard.Modifiers == ModifierKeys.Shift;

            var key = e.Key.ToString();
            var newKey = "";
            
            if (key.Length == 1)
            {
                newKey = _isShiftDown ? key : key.ToLower();
            }
            else
            {
                if (_isShiftDown)
                    return;
            }

            if (key.Length == 2)
            {
                if (key.StartsWith("D"))
                    newKey = key.Substring(1);
            }

            TbPassword.Password = TbPassword.Password + newKey;
            TbPassword.SelectAll();
            e.Handled = true;    
        }
    }
}
