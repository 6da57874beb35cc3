#region

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using log4net;

#endregion

namespace Draleria.TVSPro.Main
{
  using System.Diagnostics;
  using System.Windows.Threading;

  using Draleria.TVSPro.Controller;
  using Draleria.TVSPro.DTO;
  using Draleria.TVSPro.Lib;
  using Draleria.TVSPro.Main.Properties;
  using Draleria.TVSPro.Pmgti;

  using I18n = Draleria.TVSPro.Main.Resources.I18n;
  using Settings = Draleria.TVSPro.Main.Properties.Settings;

  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App
  {
    #region Constants

    public const string deDE = "de-DE";
    public const string frFR = "fr-FR";
    public const string enEN = "en-GB";

#pragma warning disable 1591
    /// <summary>
    /// Base folder for both the current and the older database location, so both paths resolve
    /// under the same per-user root.
    /// </summary>
    public const Environment.SpecialFolder ApplicationParentFolder = Environment.SpecialFolder.ApplicationData;
#pragma warning restore 1591

    #endregion

    #region Static Fields

    /// <summary>
    /// The log.
    /// </summary>
    public static ILog log = LogManager.GetLogger(typeof(App));

    private static bool PmgtiInUse;

    /// <summary>
    /// Public and unsynchronised; set from elsewhere and read as a plain flag.
    /// </summary>
    public static bool RfidPollingDisabled = false;

    private static readonly object pmgtiStatus = new object();

#pragma warning disable 1591
    /// <summary>
    /// Stays false until OpenDatabase succeeds, and the contact dialog's add command is disabled
    /// while it is false.
    /// </summary>
    public static bool IsWritePermitted = false;
#pragma warning restore 1591

    #endregion

    #region Constructors

    /// <summary>
    /// German is applied before settings are read; AppStartup later overrides the thread cultures
    /// with the configured language.
    /// </summary>
    public App()
    {
      var culture = new CultureInfo(deDE);
      Thread.CurrentThread.CurrentCulture = culture;
      Thread.CurrentThread.CurrentUICulture = culture;
      Draleria.TVSPro.Main.Properties.Resources.Culture = culture;
    }

    #endregion

    #region Properties

    public static ObservableCollection<Folders> AllFolders { get; set; }

    /// <summary>
    /// Gets the MSystem.
    /// </summary>
    public static SystemParams MSystem
    {
      get
      {
        // Built fresh on every access from the settings, so each read re-parses the config and may
        // log the same parse error again.
        var system = new SystemParams();
        var setting = Settings.Default.system;
        // The unreplaced placeholder means no system is configured and maps to 0xFF, which
        // AppStartup treats as "skip the PMGTI check". A value that fails to parse maps to
        // 0xFFFFFFFF instead, so it does not skip the check.
        if (setting.Equals("@system@")) system.ProgrammingDevice = 0xFF;
        else
          try
          {
            system.ProgrammingDevice = Convert.ToUInt32(setting);
          }
          catch (Exception exception)
          {
            log.ErrorFormat("Error retrieving system from config file: {0}", exception.Message);
            system.ProgrammingDevice = 0xFFFFFFFF;
          }

        setting = Settings.Default.systemRadio;
        if (setting.Equals("@systemRadio@")) system.Radio = 0xFF;
        else
          try
          {
            system.Radio = Convert.ToUInt32(setting);
          }
          catch (Exception exception)
          {
            log.ErrorFormat("Error retrieving systemRadio from config file: {0}", exception.Message);
            system.Radio = 0xFFFFFFFF;
          }

        setting = Settings.Default.systemRfid;
        if (setting.Equals("@systemRfid@")) system.Rfid = 0xFF;
        else
          try
          {
            system.Rfid = Convert.ToUInt32(setting);
          }
          catch (Exception exception)
          {
            log.ErrorFormat("Error retrieving systemRfid from config file: {0}", exception.Message);
            system.Rfid = 0xFFFFFFFF;
          }

        return system;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The app_ startup.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="args">
    /// The args.
    /// </param>
    private void AppStartup(object sender, StartupEventArgs args)
    {
      Assembly myAssembly = Assembly.GetExecutingAssembly();
      System.Version assemblyVersion = myAssembly.GetName().Version;
      log.InfoFormat("Starting Teletaster IRP version {0}.{1}.{2}", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build);

      //Set language first...
      string currentLanguage = GetCurrentLanguage();
      // Must run before the handler below is attached and before any dialog, so messages use the
      // chosen culture.
      SetLanguage(currentLanguage);

      //...so that our exception handler will have our translations...
      DispatcherUnhandledException += delegate(object sender2, DispatcherUnhandledExceptionEventArgs e)
                                        {
                                          if (e.Exception != null)
                                          {
                                            log.FatalFormat("Unhandled exception {0}: {1}: {2}", e.Exception.Message, e.Exception.InnerException, e.Exception.StackTrace);
                                          }

                                          MessageBox.Show(
                                            string.Format(I18n.uncoughtEceptionMsg, e.Exception != null ? e.Exception.Message : ""),
                                            I18n.uncoughtExceptionTitle, MessageBoxButton.OK,
                                            MessageBoxImage.Exclamation);
                                          // Marks the exception handled so the application keeps
                                          // running after the message instead of terminating.
                                          e.Handled = true;
                                        };
      //...and if this succeeded we are going to open the database.
      if (OpenDatabase())
      {
        //Now we'll check if the configured PMGTI is plugged in...
        if (MSystem.ProgrammingDevice != 0xFF && !Pmgti.Controller.IsPmgtiConnected(MSystem))
        {
          //...and if not we are not starting but ....
          if (Current != null) Current.Shutdown();
          // Shutdown only queues the exit; the return is what keeps the main window from being
          // created.
          log.Info("Terminating because the PMGTI was not found.");
          return;
        }
        // ...if it is we can open the main window.
        var window = new MainWindow();
        window.Show();
      }
      else
      {
        //...terminating if the database could not be opened.
        if (Current != null) Current.Shutdown();
      }
    }

    /// <summary>
    /// Gets the current language.
    /// </summary>
    /// <returns></returns>
    public static string GetCurrentLanguage()
    {
      string currentLanguage = Settings.Default.Language;
      log.DebugFormat("Last used language: '{0}'", currentLanguage);
      // Only the three supported cultures are accepted; anything else, including a null setting,
      // falls back to the default and is written back to the settings.
      if (currentLanguage != deDE && currentLanguage != enEN && currentLanguage != frFR)
      {
        currentLanguage = GetDefaultLanguage();
        log.DebugFormat("Setting language to default language '{0}'", currentLanguage);
        Settings.Default.Language = currentLanguage;
      }

      //so user can't mess up the process by changing the config file while program is running
      if (currentLanguage == frFR && !LanguageFolderExists(frFR))
      {
        currentLanguage = GetDefaultLanguage();
        log.DebugFormat("Setting language to default language '{0}'", currentLanguage);
        Settings.Default.Language = currentLanguage;
      }

      log.DebugFormat("Using language '{0}'", currentLanguage);
      return currentLanguage;
    }

    /// <summary>
    /// Sets the language.
    /// </summary>
    /// <param name="culture">
    /// The culture.
    /// </param>
    public static void SetLanguage(string culture)
    {
      log.InfoFormat("Setting language to '{0}'", culture);

      Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
      Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
      Draleria.TVSPro.Main.Properties.Resources.Culture = Thread.CurrentThread.CurrentUICulture;
    }

    /// <summary>
    /// Reading this property can move the database file on disk, not just return a path.
    /// </summary>
    public static string DatabaseName { get { return moveDatabaseIfRequiredAndGetDatabaseName(); } }

    /// <summary>
    /// Opens the database.
    /// </summary>
    /// <returns>True if the database could be opened.</returns>
    private bool OpenDatabase()
    {
      log.Info("Open database ...");
      string databaseName = moveDatabaseIfRequiredAndGetDatabaseName();
      log.InfoFormat("Database name = {0}", databaseName);

      //The current password
      string password = string.Empty;

      //If the database could be opened
      bool dbopened = false;

      //A counter how often we tried to open the database
      int counter = 0;

      //The dialogs we need if the database can only be opened with a password.
      Welcome[] dlgs = { new Welcome(), new Welcome(), new Welcome(), new Welcome() };

      //First we'll try to open the database with an empty password
      //If that fails we are going to ask for a password as often until the the user
      //deliveres a correct one or we fail 4 times in total.
      while (!dbopened && counter++ <= 3)
      {
        //The shown password box will be empty at this point since the
        //user had the opportunity to provide a correct password.
        password = string.Empty;
        // Pass 1 tries the empty password silently; passes 2 to 4 each use their own dialog,
        // dlgs[0] to dlgs[3], so at most three prompts.
        if (counter > 1)
        {
          //ignoring the first pass we'll ask for a password
          Welcome dlg = dlgs[counter - 2];
          dlg.ShowDialog();
          //If the user closes the dialog instead of clicking on OK
          //We are going to exit the application immediatly.
          if (!dlg.Result)
          {
            log.Info("User closes Teletaster IRP when asked for database password.");
            // Cancelling a prompt ends startup at once and skips the wrong-password count.
            return false;
          }

          //Deliver the password to the opening method.
          password = dlg.tbPassRead.Password;
        }
        log.Info("Checking password and running migrations...");
        try
        {
          dbopened = Draleria.TVSPro.Controller.Controller.Init(databaseName, password);
        }
        catch (AppIsTooOldException)
        {
          MessageBox.Show(I18n.AppTooOld, I18n.AppTooOldTitle, MessageBoxButton.OK,
                          MessageBoxImage.Asterisk);
          log.Warn("Closing Teletaster IRP because database has already been upgraded for use with a more recent version.");
          return false;
        }

        //If the first attempt to open the database with no password fails
        //We don't need to yell at the user yet.
        if (counter > 1 && !dbopened)
        {
          MessageBox.Show(I18n.WrongPassword, I18n.WrongPasswordTitle, MessageBoxButton.OK,
                          MessageBoxImage.Exclamation);
        }
      }
      //Log what happened just for the records
      if (counter == 1) log.Info("Database opened with empty password");

      //Close the remaining password dialogs if they are open.
      int i;
      // Closes the dialogs not yet shown: after success on pass 1, counter is 1 and dlgs[0..3] are
      // closed, dlgs[3] being the one no pass shows.
      for (i = counter - 1; i < dlgs.Length; i++)
        dlgs[i].Close();

      //If we failed to open the database terminate the application.
      if (!dbopened)
      {
        log.Warn("Closing Teletaster IRP after 3 failures to provide password.");
        MessageBox.Show(I18n.WrongDbReadPassword, I18n.WrongDbReadPasswordTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return false;
      }

      // Reached only after Controller.Init reports success.
      IsWritePermitted = true;
      return true;
    }

    private static string moveDatabaseIfRequiredAndGetDatabaseName()
    {
      var betaDbName = GetDatabaseName(Settings.Default.ApplicationFolderCompanyName,
                                       Settings.Default.ApplicationFolderName, Settings.Default.databasename);
      var originalDbName = GetDatabaseName("Draleria", "Teletaster IRP", "TeletasterIRP.sdf");

      // An "@" means the settings still hold an unreplaced placeholder, so the older fixed
      // location is used as is.
      if (betaDbName.Contains("@"))
      {
        betaDbName = originalDbName;
      }
      else if (originalDbName != betaDbName
        && File.Exists(originalDbName) && !File.Exists(betaDbName))
      {
        moveDatabase(originalDbName, betaDbName);
      }
      return betaDbName;
    }

    private static string GetDatabaseName(string applicationFolderCompanyName, string applicationFolderName, string db_name)
    {
      return Path.Combine(Environment.GetFolderPath(ApplicationParentFolder),
                          Path.Combine(applicationFolderCompanyName,
                                       Path.Combine(applicationFolderName,
                                                    db_name)));
    }

    private static void moveDatabase(string originalLocation, string newLocation)
    {
      var newFolder = Path.GetDirectoryName(newLocation);
      // File.Move needs the target folder to exist, so it is created first.
      if (!Directory.Exists(newFolder))
      {
        Directory.CreateDirectory(newFolder);
      }
      File.Move(originalLocation, newLocation);
    }

    /// <summary>
    /// Determines whether [is language folder exists] [the specified language].
    /// </summary>
    /// <param name="language">The language.</param>
    /// <returns>
    /// 	<c>true</c> if [is language folder exists] [the specified language]; otherwise, <c>false</c>.
    /// </returns>
    public static bool LanguageFolderExists(string language)
    {
      var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      if (path == null) return false;
      var fullPath = Path.Combine(path, language);
      return Directory.Exists(fullPath);
    }

    /// <summary>
    /// Gets the default language.
    /// </summary>
    /// <returns></returns>
    private static string GetDefaultLanguage()
    {
      string language = Settings.Default.DefaultLanguage;
      // The unreplaced placeholder means no default was configured, so German is used.
      if (language == "@language@")
        language = deDE;
      return language;
    }

    /// <summary>
    /// Returns true only to the caller that claimed the device; that caller must call
    /// StopUsingPmgti to release it.
    /// </summary>
    public static bool StartUsingPmgti()
    {
      // Unlocked fast path; the check is repeated inside the lock so two callers cannot both claim
      // the device.
      if (PmgtiInUse)
      {
        return false;
      }
      lock (pmgtiStatus)
      {
        if (PmgtiInUse)
        {
          return false;
        }
        PmgtiInUse = true;
        return true;
      }
    }

    public static void StopUsingPmgti()
    {
      // Releases without locking or checking ownership, so any caller can clear the flag.
      PmgtiInUse = false;
    }

    public static bool IsPmgtiAvailable()
    {
      return !PmgtiInUse;
    }

    #endregion
  }
}
