/*
 * Fills a combo box with two languages and preselects the one matching the current UI culture,
 * falling back to the first. A user change of selection raises LanguageChanged. The host can then
 * call SwitchToSelectedLanguage, which reloads index.html with the chosen short name in the lang
 * query parameter, or read that name through GetShortLanguage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Controls;

namespace CameraView.Controls
{
    public class Language
    {
        public string FullName { get; set; }
        public string ShortName { get; set; }
        public string IconUri { get; set; }

        public Language(string shortName, string fullName)
        {
            ShortName = shortName;
            FullName = fullName;
            // The icon path is built from the short name: "en" gives Images/Flags/en.png inside
            // the CameraView assembly.
            IconUri = "/CameraView;component/Images/Flags/" + ShortName + ".png";
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    public partial class ChangeLanguage
    {
        private readonly ObservableCollection<Language> _languages = new ObservableCollection<Language>();
        public event EventHandler LanguageChanged;

		public ChangeLanguage()
        {
            InitializeComponent();
            _languages.Add(new Language("en", "English"));
            _languages.Add(new Language("ru", "Русский"));
            LayoutRoot.DataContext = _languages;

            // Matches the lower-cased English culture name by prefix: "English (United States)"
            // starts with "en" and "Russian (Russia)" starts with "ru".
            foreach (var language in _languages)
                if (Thread.CurrentThread.CurrentUICulture.EnglishName.ToLower().StartsWith(language.ShortName))
                    CbLanguages.SelectedItem = language;

            // With no match, the first entry, English, is selected.
            if (CbLanguages.SelectedItem == null)
                CbLanguages.SelectedIndex = 0;
        }

        private void CbLanguages_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The initial selection has no removed items, so setting it in the constructor raises
            // no event.
            if (e.RemovedItems.Count == 0)
                return;
            if (!(CbLanguages.SelectedItem is Language))
                return;
            if (LanguageChanged != null)
                LanguageChanged(this, new EventArgs());
        }

        public void SwitchToSelectedLanguage()
        {
            var lang = CbLanguages.SelectedItem as Language;
            if (lang == null)
                return;
            // Navigating to a relative index.html reloads the page, restarting the application in
            // the new language.
            var uri = new Uri("index.html?lang=" + lang.ShortName, UriKind.Relative);
            HtmlPage.Window.Navigate(uri);
        }

		public string GetShortLanguage()
		{
			var lang = CbLanguages.SelectedItem as Language;
			// Returns an empty string when nothing is selected.
			if (lang == null)
				return "";
			return lang.ShortName;
		}
    }
}
