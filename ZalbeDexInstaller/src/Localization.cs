/*
 * Supplies the installer's interface text and license text in sixteen languages. Each language's
 * strings are written as a flat list in a fixed order, and Make pairs that list with the shared
 * Keys array, so every language table ends up with the same 39 keys. DetectLanguage picks a
 * starting language code from the current UI culture. Get turns a language code and a key into
 * display text, falling back to English. LoadEula reads the matching license text from an embedded
 * resource. All tables are built once during static initialization, and that requires Keys to be
 * initialized before Texts.
 */
using System.IO;

namespace ZalbeDex.Installer;

/// <summary>
/// Pairs a lowercase language code, which Get and LoadEula use for lookup, with a label a language
/// picker can show. As a positional record it compares by value, so two instances with the same
/// code and label are equal.
/// </summary>
public sealed record InstallerLanguage(string Code, string DisplayName);

/// <summary>
/// Exposes only lookups. The private tables are filled once by the type initializer, and no member
/// here changes them afterwards.
/// </summary>
public static class Localization
{
    /// <summary>
    /// Fixes where each text sits in every translation list: the n-th string passed to Make becomes
    /// the value of the n-th key here. The array holds 39 keys. Adding, removing or reordering a
    /// key means editing every language list in Texts at the same position, because Make checks
    /// only the count. A list that is one short makes the type initializer throw. Two swapped
    /// strings pass the check and show the wrong text. This field must stay declared above Texts,
    /// because static initializers run in textual order and Make reads Keys.
    /// </summary>
    private static readonly string[] Keys =
    {
        "Welcome", "License", "Destination", "Options", "Installing", "Finished", "Back", "Next", "Install", "Finish", "Cancel",
        "Accept", "Desktop", "StartMenu", "Launch", "RemoveData", "Uninstall", "UninstallTitle", "UninstallText",
        "SuccessInstall", "SuccessUninstall", "ChooseFolder", "PathInvalid", "Error", "WelcomeDescription", "DestinationDescription",
        "PathHint", "UpdateHint",
        "ClosingApplication", "RemovingSystemEntries", "RemovingShortcuts", "RemovingRegistry", "RemovingUserData",
        "RemovingFiles", "InstallingUninstaller", "CreatingShortcuts", "RegisteringApplication", "InstallationComplete", "UninstallationComplete"
    };

    /// <summary>
    /// Maps a language code to its key-to-text table. The outer comparer ignores case, so "DE"
    /// finds the German table. The "en" entry also acts as the fallback inside Get, so it must stay
    /// present: without it, the Texts["en"] indexer in Get would throw KeyNotFoundException on
    /// every call.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Texts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["de"] = Make(
            "Willkommen", "Nutzungsbedingungen", "Installationspfad", "Installationsoptionen", "Installation", "Abschluss",
            "Zurück", "Weiter", "Installieren", "Fertigstellen", "Abbrechen", "Ich akzeptiere die Nutzungsbedingungen",
            "Desktop-Verknüpfung erstellen", "Startmenü-Eintrag erstellen", "Anwendung nach Installation starten",
            "Benutzerdaten ebenfalls entfernen", "Deinstallieren", "NASCom deinstallieren",
            "Die Anwendung, Verknüpfungen und registrierten Systemeinträge werden entfernt. Persönliche Benutzerdaten bleiben standardmäßig erhalten.",
            "NASCom wurde erfolgreich installiert.", "NASCom wurde erfolgreich deinstalliert.", "Installationsordner auswählen",
            "Der Installationspfad ist ungültig.", "Der Vorgang konnte nicht abgeschlossen werden.",
            "Dieser Assistent installiert die Anwendung vollständig offline auf Ihrem Windows-PC.", "Wählen Sie den Ordner, in dem die Anwendung installiert werden soll.",
            "Für die Installation unter Program Files werden Administratorrechte verwendet.", "Eine vorhandene Version wird aktualisiert. Benutzerdaten werden dabei nicht entfernt.",
            "Anwendung wird geschlossen", "Dienste und geplante Aufgaben werden entfernt", "Verknüpfungen werden entfernt", "Registrierungseinträge werden entfernt",
            "Benutzerdaten werden entfernt", "Programmdateien werden entfernt", "Deinstallationsprogramm wird eingerichtet", "Verknüpfungen werden erstellt",
            "Anwendung wird registriert", "Installation abgeschlossen", "Deinstallation abgeschlossen"),
        ["en"] = Make(
            "Welcome", "License Terms", "Installation folder", "Installation options", "Installation", "Finish",
            "Back", "Next", "Install", "Finish", "Cancel", "I accept the license terms",
            "Create a desktop shortcut", "Create a Start menu entry", "Launch the application after installation",
            "Also remove user data", "Uninstall", "Uninstall NASCom",
            "The application, shortcuts and registered system entries will be removed. Personal user data is retained by default.",
            "NASCom was installed successfully.", "NASCom was uninstalled successfully.", "Choose installation folder",
            "The installation path is invalid.", "The operation could not be completed.",
            "This wizard installs the application completely offline on your Windows PC.", "Choose the folder where the application should be installed.",
            "Administrator privileges are used for installation under Program Files.", "An existing version will be updated. User data will not be removed.",
            "Closing application", "Removing services and scheduled tasks", "Removing shortcuts", "Removing registry entries",
            "Removing user data", "Removing application files", "Installing uninstaller", "Creating shortcuts",
            "Registering application", "Installation complete", "Uninstallation complete"),
        ["fr"] = Make(
            "Bienvenue", "Conditions de licence", "Dossier d’installation", "Options d’installation", "Installation", "Terminé", "Retour",
            "Suivant", "Installer", "Terminer", "Annuler", "J’accepte les conditions de licence", "Créer un raccourci sur le bureau",
            "Créer une entrée dans le menu Démarrer", "Lancer l’application après l’installation",
            "Supprimer également les données utilisateur", "Désinstaller", "Désinstaller NASCom",
            "L’application, les raccourcis et les entrées système enregistrées seront supprimés. Les données personnelles sont conservées par défaut.",
            "NASCom a été installé avec succès.", "NASCom a été désinstallé avec succès.", "Choisir le dossier d’installation",
            "Le chemin d’installation n’est pas valide.", "L’opération n’a pas pu être terminée.",
            "Cet assistant installe l’application entièrement hors ligne sur votre PC Windows.", "Choisissez le dossier dans lequel l’application doit être installée.",
            "Des droits d’administrateur sont utilisés pour l’installation sous Program Files.", "Une version existante sera mise à jour. Les données utilisateur ne seront pas supprimées.",
            "Fermeture de l’application", "Suppression des services et tâches planifiées", "Suppression des raccourcis", "Suppression des entrées du registre",
            "Suppression des données utilisateur", "Suppression des fichiers de l’application", "Installation du programme de désinstallation", "Création des raccourcis",
            "Enregistrement de l’application", "Installation terminée", "Désinstallation terminée"),
        ["es"] = Make(
            "Bienvenido", "Términos de licencia", "Carpeta de instalación", "Opciones de instalación", "Instalación", "Finalización", "Atrás",
            "Siguiente", "Instalar", "Finalizar", "Cancelar", "Acepto los términos de licencia", "Crear un acceso directo en el escritorio",
            "Crear una entrada en el menú Inicio", "Iniciar la aplicación después de instalar",
            "Eliminar también los datos del usuario", "Desinstalar", "Desinstalar NASCom",
            "Se eliminarán la aplicación, los accesos directos y las entradas del sistema registradas. Los datos personales se conservan de forma predeterminada.",
            "NASCom se instaló correctamente.", "NASCom se desinstaló correctamente.", "Elegir carpeta de instalación",
            "La ruta de instalación no es válida.", "No se pudo completar la operación.",
            "Este asistente instala la aplicación completamente sin conexión en su PC Windows.", "Elija la carpeta donde se instalará la aplicación.",
            "Se usan privilegios de administrador para instalar en Program Files.", "Se actualizará cualquier versión existente. Los datos del usuario no se eliminarán.",
            "Cerrando la aplicación", "Eliminando servicios y tareas programadas", "Eliminando accesos directos", "Eliminando entradas del registro",
            "Eliminando datos del usuario", "Eliminando archivos de la aplicación", "Instalando el desinstalador", "Creando accesos directos",
            "Registrando la aplicación", "Instalación completada", "Desinstalación completada"),
        ["it"] = Make(
            "Benvenuto", "Condizioni di licenza", "Cartella di installazione", "Opzioni di installazione", "Installazione", "Completamento",
            "Indietro", "Avanti", "Installa", "Fine", "Annulla", "Accetto le condizioni di licenza", "Crea collegamento sul desktop",
            "Crea voce nel menu Start", "Avvia l’applicazione dopo l’installazione", "Rimuovi anche i dati utente", "Disinstalla", "Disinstalla NASCom",
            "L’applicazione, i collegamenti e le voci di sistema registrate saranno rimossi. I dati personali vengono conservati per impostazione predefinita.",
            "NASCom è stato installato correttamente.", "NASCom è stato disinstallato correttamente.", "Scegli cartella di installazione",
            "Il percorso di installazione non è valido.", "Impossibile completare l’operazione.",
            "Questa procedura guidata installa l’applicazione completamente offline sul PC Windows.", "Scegliere la cartella in cui installare l’applicazione.",
            "Per l’installazione in Program Files vengono usati privilegi di amministratore.", "La versione esistente verrà aggiornata. I dati utente non saranno rimossi.",
            "Chiusura dell’applicazione", "Rimozione di servizi e attività pianificate", "Rimozione dei collegamenti", "Rimozione delle voci del registro",
            "Rimozione dei dati utente", "Rimozione dei file dell’applicazione", "Installazione del programma di disinstallazione", "Creazione dei collegamenti",
            "Registrazione dell’applicazione", "Installazione completata", "Disinstallazione completata"),
        ["nl"] = Make(
            "Welkom", "Licentievoorwaarden", "Installatiemap", "Installatieopties", "Installatie", "Voltooid", "Terug",
            "Volgende", "Installeren", "Voltooien", "Annuleren", "Ik accepteer de licentievoorwaarden", "Bureaubladsnelkoppeling maken",
            "Vermelding in het menu Start maken", "Toepassing starten na installatie", "Ook gebruikersgegevens verwijderen",
            "Verwijderen", "NASCom verwijderen",
            "De toepassing, snelkoppelingen en geregistreerde systeemvermeldingen worden verwijderd. Persoonlijke gebruikersgegevens blijven standaard behouden.",
            "NASCom is geïnstalleerd.", "NASCom is verwijderd.", "Installatiemap kiezen",
            "Het installatiepad is ongeldig.", "De bewerking kon niet worden voltooid.",
            "Deze wizard installeert de toepassing volledig offline op uw Windows-pc.", "Kies de map waarin de toepassing moet worden geïnstalleerd.",
            "Voor installatie onder Program Files worden beheerdersrechten gebruikt.", "Een bestaande versie wordt bijgewerkt. Gebruikersgegevens worden niet verwijderd.",
            "Toepassing sluiten", "Services en geplande taken verwijderen", "Snelkoppelingen verwijderen", "Registervermeldingen verwijderen",
            "Gebruikersgegevens verwijderen", "Toepassingsbestanden verwijderen", "Verwijderprogramma installeren", "Snelkoppelingen maken",
            "Toepassing registreren", "Installatie voltooid", "Verwijdering voltooid"),
        ["pl"] = Make(
            "Witamy", "Warunki licencji", "Folder instalacji", "Opcje instalacji", "Instalacja", "Zakończenie", "Wstecz",
            "Dalej", "Zainstaluj", "Zakończ", "Anuluj", "Akceptuję warunki licencji", "Utwórz skrót na pulpicie",
            "Utwórz wpis w menu Start", "Uruchom aplikację po instalacji", "Usuń również dane użytkownika", "Odinstaluj", "Odinstaluj NASCom",
            "Aplikacja, skróty i zarejestrowane wpisy systemowe zostaną usunięte. Dane osobiste są domyślnie zachowywane.",
            "NASCom został pomyślnie zainstalowany.", "NASCom został pomyślnie odinstalowany.", "Wybierz folder instalacji",
            "Ścieżka instalacji jest nieprawidłowa.", "Nie można ukończyć operacji.",
            "Ten kreator instaluje aplikację całkowicie offline na komputerze Windows.", "Wybierz folder, w którym ma zostać zainstalowana aplikacja.",
            "Instalacja w Program Files wymaga uprawnień administratora.", "Istniejąca wersja zostanie zaktualizowana. Dane użytkownika nie zostaną usunięte.",
            "Zamykanie aplikacji", "Usuwanie usług i zaplanowanych zadań", "Usuwanie skrótów", "Usuwanie wpisów rejestru",
            "Usuwanie danych użytkownika", "Usuwanie plików aplikacji", "Instalowanie deinstalatora", "Tworzenie skrótów",
            "Rejestrowanie aplikacji", "Instalacja zakończona", "Deinstalacja zakończona"),
        ["pt"] = Make(
            "Bem-vindo", "Termos da licença", "Pasta de instalação", "Opções de instalação", "Instalação", "Conclusão", "Voltar",
            "Seguinte", "Instalar", "Concluir", "Cancelar", "Aceito os termos da licença", "Criar atalho no ambiente de trabalho",
            "Criar entrada no menu Iniciar", "Iniciar a aplicação após a instalação", "Remover também os dados do utilizador", "Desinstalar", "Desinstalar NASCom",
            "A aplicação, os atalhos e as entradas de sistema registadas serão removidos. Os dados pessoais são mantidos por predefinição.",
            "NASCom foi instalado com êxito.", "NASCom foi desinstalado com êxito.", "Escolher pasta de instalação",
            "O caminho de instalação é inválido.", "Não foi possível concluir a operação.",
            "Este assistente instala a aplicação totalmente offline no seu PC Windows.", "Escolha a pasta onde a aplicação deve ser instalada.",
            "São usados privilégios de administrador para instalar em Program Files.", "Uma versão existente será atualizada. Os dados do utilizador não serão removidos.",
            "A fechar a aplicação", "A remover serviços e tarefas agendadas", "A remover atalhos", "A remover entradas do registo",
            "A remover dados do utilizador", "A remover ficheiros da aplicação", "A instalar o desinstalador", "A criar atalhos",
            "A registar a aplicação", "Instalação concluída", "Desinstalação concluída"),
        ["tr"] = Make(
            "Hoş geldiniz", "Lisans Koşulları", "Kurulum klasörü", "Kurulum seçenekleri", "Kurulum", "Tamamlandı", "Geri", "İleri",
            "Yükle", "Bitir", "İptal", "Lisans koşullarını kabul ediyorum", "Masaüstü kısayolu oluştur", "Başlat menüsü girdisi oluştur",
            "Kurulumdan sonra uygulamayı başlat", "Kullanıcı verilerini de kaldır", "Kaldır", "NASCom uygulamasını kaldır",
            "Uygulama, kısayollar ve kayıtlı sistem girdileri kaldırılacaktır. Kişisel kullanıcı verileri varsayılan olarak korunur.",
            "NASCom başarıyla yüklendi.", "NASCom başarıyla kaldırıldı.", "Kurulum klasörünü seç",
            "Kurulum yolu geçersiz.", "İşlem tamamlanamadı.",
            "Bu sihirbaz uygulamayı Windows bilgisayarınıza tamamen çevrimdışı olarak yükler.", "Uygulamanın yükleneceği klasörü seçin.",
            "Program Files altına kurulum için yönetici ayrıcalıkları kullanılır.", "Mevcut sürüm güncellenecektir. Kullanıcı verileri kaldırılmayacaktır.",
            "Uygulama kapatılıyor", "Hizmetler ve zamanlanmış görevler kaldırılıyor", "Kısayollar kaldırılıyor",
            "Kayıt defteri girdileri kaldırılıyor", "Kullanıcı verileri kaldırılıyor", "Uygulama dosyaları kaldırılıyor", "Kaldırıcı yükleniyor",
            "Kısayollar oluşturuluyor", "Uygulama kaydediliyor", "Kurulum tamamlandı", "Kaldırma tamamlandı"),
        ["el"] = Make(
            "Καλώς ορίσατε", "Όροι άδειας χρήσης", "Φάκελος εγκατάστασης", "Επιλογές εγκατάστασης", "Εγκατάσταση", "Ολοκλήρωση",
            "Πίσω", "Επόμενο", "Εγκατάσταση", "Τέλος", "Ακύρωση", "Αποδέχομαι τους όρους άδειας χρήσης", "Δημιουργία συντόμευσης επιφάνειας εργασίας",
            "Δημιουργία καταχώρισης στο μενού Έναρξη", "Εκκίνηση της εφαρμογής μετά την εγκατάσταση", "Κατάργηση και των δεδομένων χρήστη",
            "Κατάργηση εγκατάστασης", "Κατάργηση εγκατάστασης NASCom",
            "Η εφαρμογή, οι συντομεύσεις και οι καταχωρίσεις συστήματος θα καταργηθούν. Τα προσωπικά δεδομένα διατηρούνται από προεπιλογή.",
            "Το NASCom εγκαταστάθηκε με επιτυχία.", "Το NASCom καταργήθηκε με επιτυχία.", "Επιλογή φακέλου εγκατάστασης",
            "Η διαδρομή εγκατάστασης δεν είναι έγκυρη.", "Η λειτουργία δεν ήταν δυνατό να ολοκληρωθεί.",
            "Αυτός ο οδηγός εγκαθιστά την εφαρμογή πλήρως εκτός σύνδεσης στον υπολογιστή Windows.", "Επιλέξτε τον φάκελο εγκατάστασης της εφαρμογής.",
            "Για εγκατάσταση στο Program Files χρησιμοποιούνται δικαιώματα διαχειριστή.", "Η υπάρχουσα έκδοση θα ενημερωθεί. Τα δεδομένα χρήστη δεν θα καταργηθούν.",
            "Κλείσιμο εφαρμογής", "Κατάργηση υπηρεσιών και προγραμματισμένων εργασιών", "Κατάργηση συντομεύσεων", "Κατάργηση καταχωρίσεων μητρώου",
            "Κατάργηση δεδομένων χρήστη", "Κατάργηση αρχείων εφαρμογής", "Εγκατάσταση προγράμματος κατάργησης", "Δημιουργία συντομεύσεων",
            "Καταχώριση εφαρμογής", "Η εγκατάσταση ολοκληρώθηκε", "Η κατάργηση ολοκληρώθηκε"),
        ["ru"] = Make(
            "Добро пожаловать", "Условия лицензии", "Папка установки", "Параметры установки", "Установка", "Завершение", "Назад",
            "Далее", "Установить", "Готово", "Отмена", "Я принимаю условия лицензии", "Создать ярлык на рабочем столе",
            "Создать запись в меню «Пуск»", "Запустить приложение после установки", "Также удалить данные пользователя", "Удалить", "Удалить NASCom",
            "Приложение, ярлыки и зарегистрированные системные записи будут удалены. Личные данные по умолчанию сохраняются.",
            "NASCom успешно установлен.", "NASCom успешно удалён.", "Выбрать папку установки",
            "Недопустимый путь установки.", "Не удалось завершить операцию.",
            "Этот мастер полностью автономно установит приложение на компьютер Windows.", "Выберите папку для установки приложения.",
            "Для установки в Program Files используются права администратора.", "Существующая версия будет обновлена. Данные пользователя не будут удалены.",
            "Закрытие приложения", "Удаление служб и запланированных задач", "Удаление ярлыков", "Удаление записей реестра",
            "Удаление данных пользователя", "Удаление файлов приложения", "Установка программы удаления", "Создание ярлыков",
            "Регистрация приложения", "Установка завершена", "Удаление завершено"),
        ["uk"] = Make(
            "Ласкаво просимо", "Умови ліцензії", "Папка встановлення", "Параметри встановлення", "Встановлення", "Завершення", "Назад",
            "Далі", "Встановити", "Готово", "Скасувати", "Я приймаю умови ліцензії", "Створити ярлик на робочому столі",
            "Створити запис у меню «Пуск»", "Запустити програму після встановлення", "Також видалити дані користувача", "Видалити", "Видалити NASCom",
            "Програму, ярлики та зареєстровані системні записи буде видалено. Особисті дані типово зберігаються.",
            "NASCom успішно встановлено.", "NASCom успішно видалено.", "Вибрати папку встановлення",
            "Шлях встановлення недійсний.", "Не вдалося завершити операцію.",
            "Цей майстер повністю автономно встановить програму на комп’ютер Windows.", "Виберіть папку, у якій слід встановити програму.",
            "Для встановлення в Program Files використовуються права адміністратора.", "Наявну версію буде оновлено. Дані користувача не буде видалено.",
            "Закриття програми", "Видалення служб і запланованих завдань", "Видалення ярликів", "Видалення записів реєстру",
            "Видалення даних користувача", "Видалення файлів програми", "Встановлення деінсталятора", "Створення ярликів",
            "Реєстрація програми", "Встановлення завершено", "Видалення завершено"),
        ["zh"] = Make(
            "欢迎", "许可条款", "安装文件夹", "安装选项", "安装", "完成", "上一步", "下一步", "安装", "完成", "取消", "我接受许可条款",
            "创建桌面快捷方式", "创建“开始”菜单项", "安装后启动应用程序", "同时删除用户数据", "卸载", "卸载 NASCom",
            "将删除应用程序、快捷方式和已注册的系统项。默认保留个人用户数据。",
            "NASCom 已成功安装。", "NASCom 已成功卸载。", "选择安装文件夹", "安装路径无效。", "无法完成操作。",
            "此向导将在您的 Windows 电脑上完全离线安装应用程序。", "请选择应用程序的安装文件夹。",
            "安装到 Program Files 时将使用管理员权限。", "现有版本将会更新，不会删除用户数据。", "正在关闭应用程序",
            "正在删除服务和计划任务", "正在删除快捷方式", "正在删除注册表项", "正在删除用户数据", "正在删除应用程序文件",
            "正在安装卸载程序", "正在创建快捷方式", "正在注册应用程序", "安装完成", "卸载完成"),
        ["ja"] = Make(
            "ようこそ", "ライセンス条項", "インストール先フォルダー", "インストール オプション", "インストール", "完了", "戻る", "次へ", "インストール", "完了", "キャンセル",
            "ライセンス条項に同意します", "デスクトップ ショートカットを作成", "スタート メニュー項目を作成", "インストール後にアプリケーションを起動", "ユーザー データも削除する", "アンインストール", "NASCom をアンインストール",
            "アプリケーション、ショートカット、登録済みシステム項目が削除されます。個人のユーザー データは既定で保持されます。",
            "NASCom は正常にインストールされました。", "NASCom は正常にアンインストールされました。", "インストール先フォルダーを選択", "インストール パスが無効です。", "操作を完了できませんでした。",
            "このウィザードは Windows PC にアプリケーションを完全オフラインでインストールします。", "アプリケーションをインストールするフォルダーを選択してください。", "Program Files へのインストールには管理者権限が使用されます。", "既存のバージョンは更新されます。ユーザー データは削除されません。",
            "アプリケーションを終了しています", "サービスとスケジュールされたタスクを削除しています", "ショートカットを削除しています", "レジストリ項目を削除しています", "ユーザー データを削除しています", "アプリケーション ファイルを削除しています", "アンインストーラーをインストールしています", "ショートカットを作成しています",
            "アプリケーションを登録しています", "インストールが完了しました", "アンインストールが完了しました"),
        ["ko"] = Make(
            "환영합니다", "사용권 계약", "설치 폴더", "설치 옵션", "설치", "완료", "뒤로", "다음", "설치", "마침", "취소",
            "사용권 계약에 동의합니다", "바탕 화면 바로 가기 만들기", "시작 메뉴 항목 만들기", "설치 후 응용 프로그램 실행", "사용자 데이터도 제거", "제거", "NASCom 제거",
            "응용 프로그램, 바로 가기 및 등록된 시스템 항목이 제거됩니다. 개인 사용자 데이터는 기본적으로 유지됩니다.",
            "NASCom이 성공적으로 설치되었습니다.", "NASCom이 성공적으로 제거되었습니다.", "설치 폴더 선택", "설치 경로가 잘못되었습니다.", "작업을 완료할 수 없습니다.",
            "이 마법사는 Windows PC에 응용 프로그램을 완전한 오프라인 방식으로 설치합니다.", "응용 프로그램을 설치할 폴더를 선택하십시오.",
            "Program Files에 설치할 때 관리자 권한이 사용됩니다.", "기존 버전이 업데이트됩니다. 사용자 데이터는 제거되지 않습니다.", "응용 프로그램 닫는 중",
            "서비스 및 예약 작업 제거 중", "바로 가기 제거 중", "레지스트리 항목 제거 중", "사용자 데이터 제거 중", "응용 프로그램 파일 제거 중", "제거 프로그램 설치 중",
            "바로 가기 만드는 중", "응용 프로그램 등록 중", "설치 완료", "제거 완료"),
        ["ar"] = Make(
            "مرحبًا", "شروط الترخيص", "مجلد التثبيت", "خيارات التثبيت", "التثبيت", "اكتمال", "السابق", "التالي", "تثبيت", "إنهاء", "إلغاء",
            "أوافق على شروط الترخيص", "إنشاء اختصار على سطح المكتب", "إنشاء إدخال في قائمة ابدأ", "تشغيل التطبيق بعد التثبيت", "إزالة بيانات المستخدم أيضًا", "إلغاء التثبيت", "إلغاء تثبيت NASCom",
            "ستتم إزالة التطبيق والاختصارات وإدخالات النظام المسجلة. يتم الاحتفاظ ببيانات المستخدم الشخصية افتراضيًا.",
            "تم تثبيت NASCom بنجاح.", "تم إلغاء تثبيت NASCom بنجاح.", "اختيار مجلد التثبيت", "مسار التثبيت غير صالح.", "تعذر إكمال العملية.",
            "يقوم هذا المعالج بتثبيت التطبيق بالكامل دون اتصال على كمبيوتر Windows.", "اختر المجلد الذي سيتم تثبيت التطبيق فيه.",
            "تُستخدم صلاحيات المسؤول للتثبيت ضمن Program Files.", "سيتم تحديث الإصدار الموجود. لن تتم إزالة بيانات المستخدم.", "جارٍ إغلاق التطبيق",
            "جارٍ إزالة الخدمات والمهام المجدولة", "جارٍ إزالة الاختصارات", "جارٍ إزالة إدخالات السجل", "جارٍ إزالة بيانات المستخدم", "جارٍ إزالة ملفات التطبيق", "جارٍ تثبيت برنامج الإزالة",
            "جارٍ إنشاء الاختصارات", "جارٍ تسجيل التطبيق", "اكتمل التثبيت", "اكتملت إزالة التثبيت")
    };

    /// <summary>
    /// Lists the sixteen selectable languages in display order; its codes are the same sixteen keys
    /// that Texts holds. DetectLanguage and LoadEula test membership against this list with
    /// case-sensitive ==, so the codes here must stay lowercase. A language added to Texts but not
    /// here is never detected and gets the English license. Each DisplayName is the uppercase code,
    /// two spaces, then the language's own name.
    /// </summary>
    public static IReadOnlyList<InstallerLanguage> SupportedLanguages { get; } =
    [
        new("de", "DE  Deutsch"), new("en", "EN  English"), new("fr", "FR  Français"), new("es", "ES  Español"),
        new("it", "IT  Italiano"), new("nl", "NL  Nederlands"), new("pl", "PL  Polski"), new("pt", "PT  Português"),
        new("tr", "TR  Türkçe"), new("el", "EL  Ελληνικά"), new("ru", "RU  Русский"), new("uk", "UK  Українська"),
        new("zh", "ZH  中文"), new("ja", "JA  日本語"), new("ko", "KO  한국어"), new("ar", "AR  العربية")
    ];

    /// <summary>
    /// Returns the code for the current UI culture's language when it appears in
    /// SupportedLanguages, and "en" otherwise. Only the language part of the culture is used, so
    /// region and script make no difference: de-AT and de-CH both give "de", and pt-BR gives "pt".
    /// </summary>
    public static string DetectLanguage()
    {
        // The name is lowered so the ordinal comparison below can match the lowercase codes in
        // SupportedLanguages. The invariant culture yields "iv", which is not listed and so leads
        // to English. For a language with no two-letter ISO code, .NET returns a three-letter
        // code, which also falls through to English.
        var code = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
        return SupportedLanguages.Any(language => language.Code == code) ? code : "en";
    }

    /// <summary>
    /// Looks up text in two stages, with English as the fallback at each. An unknown language code
    /// selects the English table, so Get("xx", "Next") returns "Next". Within the chosen table, an
    /// unknown key falls back to the English value and then to the key itself. Because every table
    /// is built from the same Keys, a key missing from one is missing from all, so Get("de", "Foo")
    /// returns "Foo". Lookups ignore case, so Get("DE", "next") returns "Weiter". Both fallback
    /// arguments are evaluated on every call, and a null language or key throws
    /// ArgumentNullException.
    /// </summary>
    public static string Get(string language, string key) =>
        Texts.GetValueOrDefault(language, Texts["en"]).GetValueOrDefault(key, Texts["en"].GetValueOrDefault(key, key));

    /// <summary>
    /// Returns the whole license text for a language as one string, read from an embedded resource
    /// named EULA_, then the code, then .txt. Codes not in SupportedLanguages, including null, use
    /// the English resource. A supported code whose resource is absent throws
    /// InvalidOperationException naming the resource; it does not fall back to English.
    /// </summary>
    public static string LoadEula(string language)
    {
        // This check uses case-sensitive ==, unlike the case-insensitive Texts lookup, so "DE"
        // counts as unsupported and loads the English text. Callers should pass lowercase codes,
        // such as those from DetectLanguage.
        if (!SupportedLanguages.Any(item => item.Code == language)) language = "en";
        // The name goes unchanged to GetManifestResourceStream, so it must match the embedded
        // resource's manifest name exactly; for "fr" that is EULA_fr.txt.
        var resourceName = $"EULA_{language}.txt";
        // GetManifestResourceStream returns null for an unknown name, and the ?? turns that into
        // an exception, so the caller never receives an empty license for a missing resource. The
        // using disposes the stream when the method returns.
        using var stream = typeof(Localization).Assembly.GetManifestResourceStream(resourceName)
            ?? throw new InvalidOperationException($"Embedded resource {resourceName} was not found.");
        // A StreamReader with no encoding argument reads UTF-8 and honours a byte-order mark. The
        // resource files must therefore be UTF-8, or another Unicode encoding marked by a BOM, for
        // accented and non-Latin text to decode correctly.
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Builds one language table by pairing each value with the key at the same position in Keys.
    /// Only the Texts initializer calls it, so an exception here surfaces as a
    /// TypeInitializationException on first use of Localization. After that, the class stays
    /// unusable for the rest of the process.
    /// </summary>
    private static Dictionary<string, string> Make(params string[] values)
    {
        // The count check catches lists that are too short or too long, which Zip would otherwise
        // truncate without notice: 38 values would drop the last key, UninstallationComplete, from
        // that table. The message reports both counts, for example "Translation contains 38
        // values; expected 39.". It does not detect values in the wrong order.
        if (values.Length != Keys.Length) throw new InvalidOperationException($"Translation contains {values.Length} values; expected {Keys.Length}.");
        // ToDictionary uses the same case-insensitive comparer as the lookups in Get, so "next"
        // finds the value for Next. It throws ArgumentException if Keys ever holds two names that
        // differ only in case. Duplicate values are fine: in the Chinese list, Installing and
        // Install both map to the same word.
        return Keys.Zip(values, (key, value) => (key, value)).ToDictionary(item => item.key, item => item.value, StringComparer.OrdinalIgnoreCase);
    }
}
