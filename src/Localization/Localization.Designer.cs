namespace CameraView.Localization {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан с помощью StronglyTypedResourceBuilder
    // класса с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Localization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Localization() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CameraView.Localization.Localization", typeof(Localization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить снимок.
        /// </summary>
        public static string ActionScreenshot {
            get {
                return ResourceManager.GetString("ActionScreenshot", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на В архив.
        /// </summary>
        public static string ArchiveContextMenuItemText {
            get {
                return ResourceManager.GetString("ArchiveContextMenuItemText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Перейти на интервал.
        /// </summary>
        public static string ArchiveGoToTimeFrame {
            get {
                return ResourceManager.GetString("ArchiveGoToTimeFrame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Назад.
        /// </summary>
        public static string ArchivePlayBack {
            get {
                return ResourceManager.GetString("ArchivePlayBack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вперед.
        /// </summary>
        public static string ArchivePlayForward {
            get {
                return ResourceManager.GetString("ArchivePlayForward", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скорость.
        /// </summary>
        public static string ArchiveSpeed {
            get {
                return ResourceManager.GetString("ArchiveSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стоп.
        /// </summary>
        public static string ArchiveStop {
            get {
                return ResourceManager.GetString("ArchiveStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Архив: {0}.
        /// </summary>
        public static string ArchiveString {
            get {
                return ResourceManager.GetString("ArchiveString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пропорции.
        /// </summary>
        public static string AspectRatio {
            get {
                return ResourceManager.GetString("AspectRatio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Авто.
        /// </summary>
        public static string AutoRatioRadioButtonText {
            get {
                return ResourceManager.GetString("AutoRatioRadioButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Авто.
        /// </summary>
        public static string AutoSelectGridText {
            get {
                return ResourceManager.GetString("AutoSelectGridText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получено {0} байт буферизовано {1} байт.
        /// </summary>
        public static string BufferingStatString {
            get {
                return ResourceManager.GetString("BufferingStatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Буферизация....
        /// </summary>
        public static string BufferingStatusString {
            get {
                return ResourceManager.GetString("BufferingStatusString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отмена.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменить язык.
        /// </summary>
        public static string ChangeLanguageString {
            get {
                return ResourceManager.GetString("ChangeLanguageString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сменить пароль.
        /// </summary>
        public static string ChangePasswordButton {
            get {
                return ResourceManager.GetString("ChangePasswordButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить всё.
        /// </summary>
        public static string ClearAll {
            get {
                return ResourceManager.GetString("ClearAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Свернуть всё.
        /// </summary>
        public static string CollapseAllTooltip {
            get {
                return ResourceManager.GetString("CollapseAllTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтвердите пароль.
        /// </summary>
        public static string ConfirmPassword {
            get {
                return ResourceManager.GetString("ConfirmPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обратитесь к администратору сети..
        /// </summary>
        public static string ConnectionError {
            get {
                return ResourceManager.GetString("ConnectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер контейнера: {0}x{1}.
        /// </summary>
        public static string ContainerSizeString {
            get {
                return ResourceManager.GetString("ContainerSizeString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий пароль.
        /// </summary>
        public static string CurrentPassword {
            get {
                return ResourceManager.GetString("CurrentPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Показано {0} кадров из {1}.
        /// </summary>
        public static string DisplayingStatString {
            get {
                return ResourceManager.GetString("DisplayingStatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль не был введен..
        /// </summary>
        public static string EmptyPassword {
            get {
                return ResourceManager.GetString("EmptyPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на H.264.
        /// </summary>
        public static string EnableH264 {
            get {
                return ResourceManager.GetString("EnableH264", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конец архива.
        /// </summary>
        public static string EndOfArchiveString {
            get {
                return ResourceManager.GetString("EndOfArchiveString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Развернуть всё.
        /// </summary>
        public static string ExpandAllTooltip {
            get {
                return ResourceManager.GetString("ExpandAllTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заполнение.
        /// </summary>
        public static string FillRatioRadioButtonText {
            get {
                return ResourceManager.GetString("FillRatioRadioButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Частота кадров.
        /// </summary>
        public static string FrameRate {
            get {
                return ResourceManager.GetString("FrameRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вывод видео в высоком разрешении и большим количеством кадров в секунду может привести к снижению производительности системы..
        /// </summary>
        public static string FrameRateWarning {
            get {
                return ResourceManager.GetString("FrameRateWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полноэкранный режим.
        /// </summary>
        public static string FullScreenModeContextMenuItemText {
            get {
                return ResourceManager.GetString("FullScreenModeContextMenuItemText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на 1 камера.
        /// </summary>
        public static string GridType1 {
            get {
                return ResourceManager.GetString("GridType1", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на 10 камер.
        /// </summary>
        public static string GridType10 {
            get {
                return ResourceManager.GetString("GridType10", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на 100 камер.
        /// </summary>
        public static string GridType100 {
            get {
                return ResourceManager.GetString("GridType100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 12 камер.
        /// </summary>
        public static string GridType12 {
            get {
                return ResourceManager.GetString("GridType12", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на 13 камер.
        /// </summary>
        public static string GridType13 {
            get {
                return ResourceManager.GetString("GridType13", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 16 камер.
        /// </summary>
        public static string GridType16 {
            get {
                return ResourceManager.GetString("GridType16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 2 камеры.
        /// </summary>
        public static string GridType2 {
            get {
                return ResourceManager.GetString("GridType2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 20 камер.
        /// </summary>
        public static string GridType20 {
            get {
                return ResourceManager.GetString("GridType20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 24 камеры.
        /// </summary>
        public static string GridType24 {
            get {
                return ResourceManager.GetString("GridType24", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 25 камер.
        /// </summary>
        public static string GridType25 {
            get {
                return ResourceManager.GetString("GridType25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 36 камер.
        /// </summary>
        public static string GridType36 {
            get {
                return ResourceManager.GetString("GridType36", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 4 камеры.
        /// </summary>
        public static string GridType4 {
            get {
                return ResourceManager.GetString("GridType4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 6 камер.
        /// </summary>
        public static string GridType6 {
            get {
                return ResourceManager.GetString("GridType6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 64 камеры.
        /// </summary>
        public static string GridType64 {
            get {
                return ResourceManager.GetString("GridType64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 7 камер.
        /// </summary>
        public static string GridType7 {
            get {
                return ResourceManager.GetString("GridType7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 8 камер.
        /// </summary>
        public static string GridType8 {
            get {
                return ResourceManager.GetString("GridType8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 9 камер.
        /// </summary>
        public static string GridType9 {
            get {
                return ResourceManager.GetString("GridType9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скрыть канал.
        /// </summary>
        public static string HideChannelMenuItemText {
            get {
                return ResourceManager.GetString("HideChannelMenuItemText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файлы изображений.
        /// </summary>
        public static string ImageFilesFilter {
            get {
                return ResourceManager.GetString("ImageFilesFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Некорректная авторизация..
        /// </summary>
        public static string IncorrentLogin {
            get {
                return ResourceManager.GetString("IncorrentLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация.
        /// </summary>
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вход.
        /// </summary>
        public static string LoginButtonText {
            get {
                return ResourceManager.GetString("LoginButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выйти.
        /// </summary>
        public static string LogOutButtonToolTip {
            get {
                return ResourceManager.GetString("LogOutButtonToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый и повторенный пароль не совпадают. Пожалуйста, введите их еще раз..
        /// </summary>
        public static string MismatchPasswords {
            get {
                return ResourceManager.GetString("MismatchPasswords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ к сайту запрещен по образцу мобильного устройства..
        /// </summary>
        public static string MobileDenied {
            get {
                return ResourceManager.GetString("MobileDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключиться к:.
        /// </summary>
        public static string NetworkIdentifier {
            get {
                return ResourceManager.GetString("NetworkIdentifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите адрес сети для входа в организацию. Приставки http:// и /video не требуются, например, введите 10.36.35.13:80.
        /// </summary>
        public static string NetworkIdWarning {
            get {
                return ResourceManager.GetString("NetworkIdWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый пароль.
        /// </summary>
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Соединение разорвано..
        /// </summary>
        public static string NoConnectionText {
            get {
                return ResourceManager.GetString("NoConnectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Название организации.
        /// </summary>
        public static string OrganizationName {
            get {
                return ResourceManager.GetString("OrganizationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль.
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль успешно сменен. Теперь для входа следует использовать новый пароль..
        /// </summary>
        public static string PasswordChanged {
            get {
                return ResourceManager.GetString("PasswordChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка смены пароля: {0}.
        /// </summary>
        public static string PasswordChangeFailed {
            get {
                return ResourceManager.GetString("PasswordChangeFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена пароля.
        /// </summary>
        public static string PasswordEditTitle {
            get {
                return ResourceManager.GetString("PasswordEditTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешение снимков: {0}x{1}.
        /// </summary>
        public static string PictureResolutionString {
            get {
                return ResourceManager.GetString("PictureResolutionString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить звук.
        /// </summary>
        public static string PlaySound {
            get {
                return ResourceManager.GetString("PlaySound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пресеты.
        /// </summary>
        public static string PresetsText {
            get {
                return ResourceManager.GetString("PresetsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получено: {0} байт.
        /// </summary>
        public static string ReceivingStatString {
            get {
                return ResourceManager.GetString("ReceivingStatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос видеопотока....
        /// </summary>
        public static string RequestingStreamStatusString {
            get {
                return ResourceManager.GetString("RequestingStreamStatusString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить.
        /// </summary>
        public static string SaveButtonText {
            get {
                return ResourceManager.GetString("SaveButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить настройки.
        /// </summary>
        public static string SaveSettingsButtonText {
            get {
                return ResourceManager.GetString("SaveSettingsButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск по каналу.
        /// </summary>
        public static string SearchChannels {
            get {
                return ResourceManager.GetString("SearchChannels", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать все.
        /// </summary>
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Показать.
        /// </summary>
        public static string SelectChannelMenuItemText {
            get {
                return ResourceManager.GetString("SelectChannelMenuItemText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор каналов.
        /// </summary>
        public static string SelectChannelsText {
            get {
                return ResourceManager.GetString("SelectChannelsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор каналов.
        /// </summary>
        public static string SelectChannelWindowsTitle {
            get {
                return ResourceManager.GetString("SelectChannelWindowsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать пресет.
        /// </summary>
        public static string SelectPreset {
            get {
                return ResourceManager.GetString("SelectPreset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Превышено число одновременных сессий для пользователя с сетевого адреса [адрес]. Пожалуйста, обратитесь позже или в администратору по адресу.
        /// </summary>
        public static string SessionLimitExcess {
            get {
                return ResourceManager.GetString("SessionLimitExcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ закрыт для пользователя в текущее время. Пожалуйста, обратитесь позже или администратору по адресу.
        /// </summary>
        public static string SessionTimePeriodBan {
            get {
                return ResourceManager.GetString("SessionTimePeriodBan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки организации.
        /// </summary>
        public static string SettingsButtonTooltip {
            get {
                return ResourceManager.GetString("SettingsButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки.
        /// </summary>
        public static string SettingsWindowsTitle {
            get {
                return ResourceManager.GetString("SettingsWindowsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Показать описание канала.
        /// </summary>
        public static string ShowChannelDescription {
            get {
                return ResourceManager.GetString("ShowChannelDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Показать отладочную информацию.
        /// </summary>
        public static string ShowDebugInfo {
            get {
                return ResourceManager.GetString("ShowDebugInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метки времени: {0:dd.MM.yyyy HH:mm:ss.fff}.
        /// </summary>
        public static string TimestampStatString {
            get {
                return ResourceManager.GetString("TimestampStatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Равномерный.
        /// </summary>
        public static string UniformRatioRadioButtonText {
            get {
                return ResourceManager.GetString("UniformRatioRadioButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя пользователя.
        /// </summary>
        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип пользователя.
        /// </summary>
        public static string UserType {
            get {
                return ResourceManager.GetString("UserType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Просмотр.
        /// </summary>
        public static string WatchString {
            get {
                return ResourceManager.GetString("WatchString", resourceCulture);
            }
        }
    }
}
