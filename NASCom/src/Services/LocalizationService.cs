/*
 * Holds in-memory text tables for sixteen languages and chooses the startup language from the
 * saved settings file, then a registry value, then the operating system's UI culture. T looks a
 * key up in the current language, then in German, then in English, and finally returns the key
 * itself. SetLanguage switches the language and the culture settings and can persist the choice.
 * The static constructor fills the tables through direct assignments and the two Add helpers;
 * field initializers run before it, so CurrentLanguage is already resolved while the tables are
 * still empty.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using Microsoft.Win32;

namespace NASCom.Services;

/// <summary>
/// One selectable language: its two-letter code, its name in that language, and a flag emoji.
/// </summary>
public sealed record LanguageOption(string Code, string DisplayName, string Flag);

public static class LocalizationService
{
    /// <summary>
    /// This settings folder sits under the roaming application data path, unlike the license
    /// profile, which uses the local one.
    /// </summary>
    private static readonly string SettingsDirectory =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NASCom");
    private static readonly string SettingsFile = Path.Combine(SettingsDirectory, "settings.json");

    /// <summary>
    /// Every supported code maps to its own inner table from the start, so the Add helpers can
    /// index by code; a code outside these sixteen would throw KeyNotFoundException there. Lookups
    /// use the default case-sensitive comparer.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Texts = new()
    {
        ["de"] = new(), ["en"] = new(), ["fr"] = new(), ["es"] = new(),
        ["it"] = new(), ["nl"] = new(), ["pl"] = new(), ["pt"] = new(),
        ["tr"] = new(), ["el"] = new(), ["ru"] = new(), ["uk"] = new(),
        ["zh"] = new(), ["ja"] = new(), ["ko"] = new(), ["ar"] = new()
    };

    /// <summary>
    /// SetLanguage and Normalize validate codes against this list, not against Texts. The two must
    /// stay in step, or a code accepted here would have no table.
    /// </summary>
    public static IReadOnlyList<LanguageOption> SupportedLanguages { get; } =
    [
        new("de", "Deutsch", "🇩🇪"), new("en", "English", "🇬🇧"), new("fr", "Français", "🇫🇷"),
        new("es", "Español", "🇪🇸"), new("it", "Italiano", "🇮🇹"), new("nl", "Nederlands", "🇳🇱"),
        new("pl", "Polski", "🇵🇱"), new("pt", "Português", "🇵🇹"), new("tr", "Türkçe", "🇹🇷"),
        new("el", "Ελληνικά", "🇬🇷"), new("ru", "Русский", "🇷🇺"), new("uk", "Українська", "🇺🇦"),
        new("zh", "中文", "🇨🇳"), new("ja", "日本語", "🇯🇵"), new("ko", "한국어", "🇰🇷"),
        new("ar", "العربية", "🇸🇦")
    ];

    /// <summary>
    /// Static initializers run in textual order, so SupportedLanguages and SettingsFile, which
    /// ResolveStartupLanguage needs, already exist when this runs.
    /// </summary>
    public static string CurrentLanguage { get; private set; } = ResolveStartupLanguage();

    /// <summary>
    /// For example, key Up with current language ja finds no Japanese entry and returns the German
    /// Nach oben. An unknown key Foo, found in neither German nor English, comes back as Foo.
    /// </summary>
    public static string T(string key) => Texts.TryGetValue(CurrentLanguage, out var translations) &&
                                          translations.TryGetValue(key, out var value)
        ? value
        : Texts["de"].GetValueOrDefault(key, Texts["en"].GetValueOrDefault(key, key));

    /// <summary>
    /// The format string comes from T and is formatted with the culture SetLanguage sets.
    /// Format("LocalElements", 3) in English yields 3 local items. A missing key becomes the format
    /// string itself, and too few arguments for its placeholders throw FormatException.
    /// </summary>
    public static string Format(string key, params object[] args) => string.Format(CultureInfo.CurrentCulture, T(key), args);

    /// <summary>
    /// The in-memory language and the cultures change before anything is written, so a failing
    /// write leaves the switch in effect while the exception reaches the caller.
    /// </summary>
    public static void SetLanguage(string code, bool save)
    {
        // An unsupported code falls back to English here, whereas T falls back to German for
        // missing keys.
        if (!SupportedLanguages.Any(language => language.Code.Equals(code, StringComparison.OrdinalIgnoreCase)))
            code = "en";

        CurrentLanguage = code;
        // These setters change the cultures of the calling execution context, which also affects
        // number and date formatting in Format.
        CultureInfo.CurrentUICulture = new CultureInfo(code);
        CultureInfo.CurrentCulture = new CultureInfo(code);

        if (!save)
            return;

        Directory.CreateDirectory(SettingsDirectory);
        // The file holds a single Language property and is overwritten on each save;
        // ResolveStartupLanguage reads it at the next start.
        File.WriteAllText(SettingsFile, JsonSerializer.Serialize(new AppSettings(code)));
    }

    private static string ResolveStartupLanguage()
    {
        try
        {
            if (File.Exists(SettingsFile))
            {
                var settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFile));
                // A saved value that is empty or whitespace counts as absent and falls through to
                // the registry and culture checks.
                if (!string.IsNullOrWhiteSpace(settings?.Language))
                    return Normalize(settings.Language);
            }
        }
        catch
        {
            // Defekte oder veraltete Einstellungen duerfen den Start nicht blockieren.
        }

        // The installer value wins over the operating system culture. A UI culture of de-AT gives
        // de, and the invariant culture's code iv normalizes to en.
        var installerLanguage = ReadInstallerLanguage();
        return string.IsNullOrWhiteSpace(installerLanguage)
            ? Normalize(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            : Normalize(installerLanguage);
    }

    private static string? ReadInstallerLanguage()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Software\ZalbeDex IT\NASCom");
            // The value must be stored as a string; a missing key gives null through the
            // null-conditional, and a value of another type becomes null through the as cast.
            return key?.GetValue("Language") as string;
        }
        catch
        {
            return null;
        }
    }

    private static string Normalize(string code)
    {
        // Only the first two characters are kept, lowercased. fr-CA becomes fr, PT becomes pt, and
        // an empty code becomes an empty string.
        code = code.Equals("zh", StringComparison.OrdinalIgnoreCase) ? "zh" : code[..Math.Min(2, code.Length)].ToLowerInvariant();
        // Results outside the sixteen codes, such as sv from sv-SE or the empty string, become en.
        return SupportedLanguages.Any(language => language.Code == code) ? code : "en";
    }

    /// <summary>
    /// Serialized as an object with one Language property, matching what ResolveStartupLanguage
    /// deserializes.
    /// </summary>
    private sealed record AppSettings(string Language);

    /// <summary>
    /// Sets the three prompt keys for one language and overwrites any earlier values; code must be
    /// one of the sixteen table keys.
    /// </summary>
    internal static void AddTranslations(string code, string localFolder, string nasFolder, string newName)
    {
        Texts[code]["NewLocalFolderPrompt"] = localFolder;
        Texts[code]["NewNasFolderPrompt"] = nasFolder;
        Texts[code]["NewNamePrompt"] = newName;
    }

    /// <summary>
    /// Parameter names differ from the stored keys. localItems is stored under LocalElements,
    /// desktop under DesktopFolder and downloads under DownloadsFolder, so callers of T must use
    /// the key names. connected, localItems and fileType carry a {0} placeholder for Format.
    /// </summary>
    internal static void AddDetailTranslations(
        string code,
        string connected,
        string localItems,
        string folderType,
        string fileType,
        string thisPc,
        string documents,
        string pictures,
        string music,
        string videos,
        string desktop,
        string downloads,
        string localDisk)
    {
        Texts[code]["ConnectedWithSynology"] = connected;
        Texts[code]["LocalElements"] = localItems;
        Texts[code]["FolderType"] = folderType;
        Texts[code]["FileType"] = fileType;
        Texts[code]["ThisPc"] = thisPc;
        Texts[code]["Documents"] = documents;
        Texts[code]["Pictures"] = pictures;
        Texts[code]["Music"] = music;
        Texts[code]["Videos"] = videos;
        Texts[code]["DesktopFolder"] = desktop;
        Texts[code]["DownloadsFolder"] = downloads;
        Texts[code]["LocalDisk"] = localDisk;
    }

    /// <summary>
    /// Languages without an entry for a key here, for example "Upload" in fr, resolve through the
    /// German and English fallback in T.
    /// </summary>
    static LocalizationService()
    {
        // The keys from Up through SelectFolder are assigned only for de and en, so every other
        // language shows them through the German fallback in T.
        Texts["de"]["AppTitle"] = "NASCom - NAS-Dateimanager";
        Texts["en"]["AppTitle"] = "NASCom - NAS file manager";
        Texts["de"]["DisconnectNas"] = "Trennen";
        Texts["en"]["DisconnectNas"] = "Disconnect";
        Texts["de"]["Up"] = "Nach oben";
        Texts["en"]["Up"] = "Up";
        Texts["de"]["NewFolder"] = "Neuer Ordner";
        Texts["en"]["NewFolder"] = "New folder";
        Texts["de"]["Rename"] = "Umbenennen";
        Texts["en"]["Rename"] = "Rename";
        Texts["de"]["Upload"] = "Hochladen →";
        Texts["en"]["Upload"] = "Upload →";
        Texts["de"]["Download"] = "← Herunterladen";
        Texts["en"]["Download"] = "← Download";
        Texts["de"]["MoveToNas"] = "Zum NAS verschieben →";
        Texts["en"]["MoveToNas"] = "Move to NAS →";
        Texts["de"]["MoveToPc"] = "← Zum PC verschieben";
        Texts["en"]["MoveToPc"] = "← Move to PC";
        Texts["de"]["ColumnName"] = "Name";
        Texts["en"]["ColumnName"] = "Name";
        Texts["de"]["ColumnType"] = "Typ";
        Texts["en"]["ColumnType"] = "Type";
        Texts["de"]["ColumnSize"] = "Größe";
        Texts["en"]["ColumnSize"] = "Size";
        Texts["de"]["ColumnModified"] = "Geändert";
        Texts["en"]["ColumnModified"] = "Modified";
        Texts["de"]["SelectFolder"] = "Bitte zuerst einen Zielordner öffnen.";
        Texts["en"]["SelectFolder"] = "Open a destination folder first.";
        // Together with the German and English entries above, these lines give each of the sixteen
        // languages its own DisconnectNas text.
        Texts["fr"]["DisconnectNas"] = "Déconnecter";
        Texts["es"]["DisconnectNas"] = "Desconectar";
        Texts["it"]["DisconnectNas"] = "Disconnetti";
        Texts["nl"]["DisconnectNas"] = "Verbinding verbreken";
        Texts["pl"]["DisconnectNas"] = "Rozłącz";
        Texts["pt"]["DisconnectNas"] = "Desconectar";
        Texts["tr"]["DisconnectNas"] = "Bağlantıyı kes";
        Texts["el"]["DisconnectNas"] = "Αποσύνδεση";
        Texts["ru"]["DisconnectNas"] = "Отключить";
        Texts["uk"]["DisconnectNas"] = "Відключити";
        Texts["zh"]["DisconnectNas"] = "断开连接";
        Texts["ja"]["DisconnectNas"] = "切断";
        Texts["ko"]["DisconnectNas"] = "연결 해제";
        Texts["ar"]["DisconnectNas"] = "قطع الاتصال";

        // Placeholder positions differ by language; Russian, for example, puts the count after its
        // label. Format fills {0} wherever it appears.
        AddDetailTranslations("de", "Verbunden mit Synology: {0}", "{0} lokale Elemente", "Dateiordner", "{0}-Datei", "Dieser PC", "Dokumente", "Bilder", "Musik", "Videos", "Desktop", "Downloads", "Lokaler Datenträger");
        AddDetailTranslations("en", "Connected to Synology: {0}", "{0} local items", "File folder", "{0} file", "This PC", "Documents", "Pictures", "Music", "Videos", "Desktop", "Downloads", "Local Disk");
        AddDetailTranslations("fr", "Connecté à Synology : {0}", "{0} éléments locaux", "Dossier", "Fichier {0}", "Ce PC", "Documents", "Images", "Musique", "Vidéos", "Bureau", "Téléchargements", "Disque local");
        AddDetailTranslations("es", "Conectado a Synology: {0}", "{0} elementos locales", "Carpeta de archivos", "Archivo {0}", "Este equipo", "Documentos", "Imágenes", "Música", "Vídeos", "Escritorio", "Descargas", "Disco local");
        AddDetailTranslations("it", "Connesso a Synology: {0}", "{0} elementi locali", "Cartella di file", "File {0}", "Questo PC", "Documenti", "Immagini", "Musica", "Video", "Desktop", "Download", "Disco locale");
        AddDetailTranslations("nl", "Verbonden met Synology: {0}", "{0} lokale items", "Bestandsmap", "{0}-bestand", "Deze pc", "Documenten", "Afbeeldingen", "Muziek", "Video's", "Bureaublad", "Downloads", "Lokale schijf");
        AddDetailTranslations("pl", "Połączono z Synology: {0}", "{0} elementów lokalnych", "Folder plików", "Plik {0}", "Ten komputer", "Dokumenty", "Obrazy", "Muzyka", "Wideo", "Pulpit", "Pobrane", "Dysk lokalny");
        AddDetailTranslations("pt", "Ligado ao Synology: {0}", "{0} itens locais", "Pasta de ficheiros", "Ficheiro {0}", "Este PC", "Documentos", "Imagens", "Música", "Vídeos", "Ambiente de trabalho", "Transferências", "Disco local");
        AddDetailTranslations("tr", "Synology'ye bağlandı: {0}", "{0} yerel öğe", "Dosya klasörü", "{0} dosyası", "Bu bilgisayar", "Belgeler", "Resimler", "Müzik", "Videolar", "Masaüstü", "İndirilenler", "Yerel Disk");
        AddDetailTranslations("el", "Συνδέθηκε με Synology: {0}", "{0} τοπικά στοιχεία", "Φάκελος αρχείων", "Αρχείο {0}", "Αυτός ο υπολογιστής", "Έγγραφα", "Εικόνες", "Μουσική", "Βίντεο", "Επιφάνεια εργασίας", "Λήψεις", "Τοπικός δίσκος");
        AddDetailTranslations("ru", "Подключено к Synology: {0}", "Локальных элементов: {0}", "Папка с файлами", "Файл {0}", "Этот компьютер", "Документы", "Изображения", "Музыка", "Видео", "Рабочий стол", "Загрузки", "Локальный диск");
        AddDetailTranslations("uk", "Підключено до Synology: {0}", "Локальних елементів: {0}", "Папка з файлами", "Файл {0}", "Цей комп’ютер", "Документи", "Зображення", "Музика", "Відео", "Робочий стіл", "Завантаження", "Локальний диск");
        AddDetailTranslations("zh", "已连接到 Synology：{0}", "{0} 个本地项目", "文件夹", "{0} 文件", "此电脑", "文档", "图片", "音乐", "视频", "桌面", "下载", "本地磁盘");
        AddDetailTranslations("ja", "Synology に接続済み: {0}", "ローカル項目: {0}", "ファイル フォルダー", "{0} ファイル", "この PC", "ドキュメント", "画像", "ミュージック", "ビデオ", "デスクトップ", "ダウンロード", "ローカル ディスク");
        AddDetailTranslations("ko", "Synology에 연결됨: {0}", "로컬 항목 {0}개", "파일 폴더", "{0} 파일", "내 PC", "문서", "사진", "음악", "비디오", "바탕 화면", "다운로드", "로컬 디스크");
        AddDetailTranslations("ar", "متصل بـ Synology: {0}", "{0} من العناصر المحلية", "مجلد ملفات", "ملف {0}", "هذا الكمبيوتر", "المستندات", "الصور", "الموسيقى", "مقاطع الفيديو", "سطح المكتب", "التنزيلات", "القرص المحلي");

        // These fourteen lines, together with the German and English titles above, give each
        // supported language an AppTitle entry.
        Texts["fr"]["AppTitle"] = "NASCom - Gestionnaire de fichiers NAS";
        Texts["es"]["AppTitle"] = "NASCom - Administrador de archivos NAS";
        Texts["it"]["AppTitle"] = "NASCom - Gestione file NAS";
        Texts["nl"]["AppTitle"] = "NASCom - NAS-bestandsbeheer";
        Texts["pl"]["AppTitle"] = "NASCom - Menedżer plików NAS";
        Texts["pt"]["AppTitle"] = "NASCom - Gestor de ficheiros NAS";
        Texts["tr"]["AppTitle"] = "NASCom - NAS dosya yöneticisi";
        Texts["el"]["AppTitle"] = "NASCom - Διαχειριστής αρχείων NAS";
        Texts["ru"]["AppTitle"] = "NASCom - Файловый менеджер NAS";
        Texts["uk"]["AppTitle"] = "NASCom - Файловий менеджер NAS";
        Texts["zh"]["AppTitle"] = "NASCom - NAS 文件管理器";
        Texts["ja"]["AppTitle"] = "NASCom - NAS ファイルマネージャー";
        Texts["ko"]["AppTitle"] = "NASCom - NAS 파일 관리자";
        Texts["ar"]["AppTitle"] = "NASCom - مدير ملفات NAS";

        // Each of the sixteen codes receives all three prompts, so these keys never fall back to
        // German.
        AddTranslations("de", "Name des neuen lokalen Ordners:", "Name des neuen NAS-Ordners:", "Neuer Name:");
        AddTranslations("en", "Name of the new local folder:", "Name of the new NAS folder:", "New name:");
        AddTranslations("fr", "Nom du nouveau dossier local :", "Nom du nouveau dossier NAS :", "Nouveau nom :");
        AddTranslations("es", "Nombre de la nueva carpeta local:", "Nombre de la nueva carpeta NAS:", "Nuevo nombre:");
        AddTranslations("it", "Nome della nuova cartella locale:", "Nome della nuova cartella NAS:", "Nuovo nome:");
        AddTranslations("nl", "Naam van de nieuwe lokale map:", "Naam van de nieuwe NAS-map:", "Nieuwe naam:");
        AddTranslations("pl", "Nazwa nowego folderu lokalnego:", "Nazwa nowego folderu NAS:", "Nowa nazwa:");
        AddTranslations("pt", "Nome da nova pasta local:", "Nome da nova pasta NAS:", "Novo nome:");
        AddTranslations("tr", "Yeni yerel klasörün adı:", "Yeni NAS klasörünün adı:", "Yeni ad:");
        AddTranslations("el", "Όνομα νέου τοπικού φακέλου:", "Όνομα νέου φακέλου NAS:", "Νέο όνομα:");
        AddTranslations("ru", "Имя новой локальной папки:", "Имя новой папки NAS:", "Новое имя:");
        AddTranslations("uk", "Ім’я нової локальної папки:", "Ім’я нової папки NAS:", "Нове ім’я:");
        AddTranslations("zh", "新本地文件夹的名称：", "新 NAS 文件夹的名称：", "新名称：");
        AddTranslations("ja", "新しいローカル フォルダーの名前:", "新しい NAS フォルダーの名前:", "新しい名前:");
        AddTranslations("ko", "새 로컬 폴더 이름:", "새 NAS 폴더 이름:", "새 이름:");
        AddTranslations("ar", "اسم المجلد المحلي الجديد:", "اسم مجلد NAS الجديد:", "الاسم الجديد:");
    }
}
