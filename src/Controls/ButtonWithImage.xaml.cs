/*
 * A user control that relays its inner button's click as a plain Click event and passes ImgSource
 * and Text through dependency properties to its template. TextVisibility is derived from Text and
 * has no storage of its own. It is announced through INotifyPropertyChanged from the Text setter,
 * so bindings re-read it when the text changes through that setter.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CameraView.Controls
{
    public partial class ButtonWithImage : INotifyPropertyChanged
    {
        public event EventHandler Click;

        protected virtual void OnClicked()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        #region Прокидывание изображения в кнопку
        /// <summary>Property Declaraction(ImgSource )</summary>
        public static readonly DependencyProperty ImgSourceProperty = DependencyProperty.Register("ImgSource", typeof(ImageSource), typeof(ButtonWithImage), new PropertyMetadata(null));

        /// <summary>Property (ImgSource)</summary>
        public ImageSource ImgSource
        {
            get
            {
                return (ImageSource)GetValue(ImgSourceProperty);
            }
            set
            {
                SetValue(ImgSourceProperty, value);
            }
        }
        #endregion
        #region Прокидывание текста в кнопку

        /// <summary> Свойство для прокидывания текста в кнопку </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ButtonWithImage), new PropertyMetadata(null));

        /// <summary> "Пробросная" реализация для свойства Text</summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
                // TextProperty has no change callback, so this notice goes out only when the CLR
                // setter runs, not when the value is set by SetValue or by a binding on
                // TextProperty.
                OnPropertyChanged("TextVisibility");
            }
        }

        /// <summary> Свойство для управления видимостью элемента </summary>
        public Visibility TextVisibility
        {
            get
            {
                // A null or empty text collapses the text element, leaving only the image.
                return string.IsNullOrEmpty(Text) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion

        public ButtonWithImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Relays the inner button's click as this control's Click event.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            OnClicked();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
