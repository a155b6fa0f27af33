/*
 * Drives a CombiB30 lock over the current connection. Each private helper wraps one device task in
 * a CombiBTasksDto, queues it on the IExecutionConnection and blocks on WaitingTask with a short
 * timeout. It then reads the task's or the DTO's result. The public methods chain these helpers
 * into longer sessions: LoadAllSettings copies the lock's configuration and user-code states into
 * the shared ICombiB30Settings, and SaveAllSettings writes edited values back and re-reads them to
 * verify. The audit methods read the header, configuration and event log. Several write sequences
 * start with SendCancel and Authorize before the command itself, and settings and audit data can
 * be exported to XML, text or a Rijndael-encrypted file and imported again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using Core.ApiInterfaces;

using Connection.CombiB30Tasks;
using Connection.CombiB30Tasks.AuditTasks;
using Connection.CombiBTaskInterfaces;
using Connection.Dto;

using Symelor.Safelock.Globalization;

using Unity;

using IExecutionConnection = Connection.Interfaces.IExecutionConnection;
  
namespace Core.Functions
{  
  /// <summary>
  /// Many methods return nothing and leave their results in _combiB30Settings or
  /// _applicationSettings, so callers read those objects after a call instead of a return value.
  /// </summary>
  public class CombiB30Functions : ICombiB30Functions
  {
    #region Members
    /// <summary>
    /// Source of CurrentConnection and IsConnected; every device helper checks CurrentConnection
    /// for null and skips the device call when there is none.
    /// </summary>
    private readonly IConnections _connections;
    /// <summary>
    /// Shared model: it holds the values the user edited, the values read back from the lock, the
    /// user code entries and the audit data. Loads fill it and saves read from it.
    /// </summary>
    private ICombiB30Settings _combiB30Settings;
    /// <summary>
    /// Built over the same IConnections; used here only to read the firmware version number.
    /// </summary>
    private CombiB30CommonFunctions _combiB30CommonFunctions;
    /// <summary>
    /// Holds LockState, written by LoadLockState and read by Authorize to choose between the Ap
    /// task and the master PIN.
    /// </summary>
    private readonly IApplicationSettings _applicationSettings;
    /// <summary>
    /// Computed once per instance. The first 16 characters of its invariant-culture text, encoded
    /// as UTF-16, give the 32-byte Rijndael key used by every encrypt and decrypt method here.
    /// Export and import match only when both derive the same text.
    /// </summary>
    private readonly double _p = Math.Pow(Math.Sin(Math.Pow(15.6275, 10)), Math.Sin(Math.Pow(15.6275, 10)));
    /// <summary>
    /// First 8 characters of an invariant-culture number string. UTF-16 encoding turns them into
    /// the 16-byte IV paired with the key from _p, which fits Rijndael's default 128-bit block.
    /// </summary>
    private readonly string _i = (Math.Pow(3.1255, 234.53)).ToString(CultureInfo.InvariantCulture).Substring(0, 8);
   
    #endregion

    #region Constructors

    /// <summary>
    /// Resolves the connections and both settings objects from the Unity container once.
    /// CombiB30CommonFunctions gets the same IConnections, so version reads go over the same
    /// current connection.
    /// </summary>
    public CombiB30Functions(IUnityContainer container)
    {
      _connections = container.Resolve<IConnections>();
      _combiB30Settings = container.Resolve<ICombiB30Settings>();
      _applicationSettings = container.Resolve<IApplicationSettings>();
      _combiB30CommonFunctions = new CombiB30CommonFunctions(_connections);
    }

    #endregion

    /// <summary>
    /// Writes edited settings to the lock and verifies them by reading back. It returns one of
    /// three things: a list of failed items separated by line breaks, an empty string when
    /// everything matched or the run was cancelled, or the NoProgrammingMode text when the first
    /// dual mode read fails.
    /// </summary>
    public string SaveAllSettings(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)
    {
      string errorMsg = "";

      // A time delay requires a nonzero confirmation window. In that case nothing is sent, a
      // message box explains the problem and the still empty errorMsg is returned.
      if (_combiB30Settings.TimeDelay > 0 &&  _combiB30Settings.ConfirmationWindow == 0)
      {
        var confirmationWindowCannotBeZero = TranslationManager.Translate("MissingConfirmationWindow");
        MessageBox.Show(TranslationManager.Translate("ErrorSaveAllSettings") + "\r\n" + confirmationWindowCannotBeZero);
        return errorMsg;
      }
     
      // The setting's DualMode is the wanted value. It is captured first because SendDualMode
      // overwrites the setting with what the lock reports.
      var originalDualMode = _combiB30Settings.DualMode;
     
      // SendDualMode returns false only when its initial dual mode read fails, and that case is
      // reported as NoProgrammingMode in the else branch.
      if (SendDualMode(cancellationToken, originalDualMode))
      {
        // Only edited entries whose confirmation PIN has exactly 8 characters are programmed;
        // PinConfirmed is a string, so Count() counts characters.
        foreach (var userCode in _combiB30Settings.UserCodeSettings.Where(
          userCode => userCode.HasChanges &&
                      userCode.PinConfirmed != null && 
                      userCode.PinConfirmed.Count() == 8))
        {
          // The PIN must start with the two-digit user ID. For user 7, the PIN 07123456 passes,
          // while 12345678 is skipped silently.
          if (userCode.Pin.Substring(0, 2) != userCode.UserId.ToString("D2"))
            continue;

          // A code that already exists on the lock, active or disabled, is deleted before the new
          // PIN is written. The delete is a delete command followed by SetUserCodeState with
          // Delete, which is always sent.
          if (userCode.State == UserCodeState.Active || userCode.State == UserCodeState.Disabled)
          {
            SendCancel(cancellationToken);
            Authorize(cancellationToken);
            SendDeleteUserCode(cancellationToken);
            SetUserCodeState(userCode.UserId, UserCodeState.Delete, cancellationToken);
          }
          // PIN write order: cancel pending input, authorize, send Ap3, then send the PIN and its
          // confirmation as two SetNewPin calls. int.Parse turns 07123456 into the int 7123456
          // before it is passed on.
          SendCancel(cancellationToken);
          Authorize(cancellationToken);
          SendAp3(cancellationToken);
          SetNewPin(int.Parse(userCode.Pin), cancellationToken);
          SetNewPin(int.Parse(userCode.PinConfirmed), cancellationToken);
        }
        
        if (cancellationToken.IsCancellationRequested)
          return "";

        // One slot per user ID 0 to 95, matching the highest ID read back later. An empty string
        // means no target state was recorded, and the check at the end skips that ID.
        var userCodeStates = new List<string>();

        for (var i = 0; i <= 95; i++)
        {
          userCodeStates.Add("");
        }  

        if (cancellationToken.IsCancellationRequested)
          return "";
        
        // SaveCodeStates sends the enable, disable and delete changes and returns the same list
        // with the expected state name stored at each changed user ID.
        userCodeStates = SaveCodeStates(cancellationToken, userCodeStates);
        

        if (cancellationToken.IsCancellationRequested)
          return "";

        // Re-reads dual mode after the user-code changes, which involve deletes and new PINs, and
        // sends the wanted mode again if the lock no longer matches.
        var dualModeTaskResult = GetDualMode(cancellationToken);
        
        if (!dualModeTaskResult.HasError)
        {
          if (!((bool)dualModeTaskResult.PayLoad == originalDualMode))
          {
            SendDualMode(cancellationToken, originalDualMode);
            if (cancellationToken.IsCancellationRequested)
              return "";
          }

          // A second read confirms the result. A mismatch adds the translated ErrorSaveDualMode
          // line, indented with three spaces and a dash like every other error line.
          if ((bool)GetDualMode(cancellationToken).PayLoad != originalDualMode)
          {
            errorMsg = errorMsg + ("   - " + TranslationManager.Translate("ErrorSaveDualMode")) + "\r\n";
          }
          SendCancel(cancellationToken);
          // For the silent alarm, the setting is first overwritten with the lock's value. Only if
          // that differs from the wanted value is SetSilentAlarm sent and the lock read again. The
          // set task carries no value, so it is sent only when a change is needed.
          var originalSilentAlarm = _combiB30Settings.SilentAlarm;
          var getSilentAlarmTask = GetSilentAlarm(cancellationToken);
          if (getSilentAlarmTask.PayLoad != null)
          {
            _combiB30Settings.SilentAlarm = (bool) (GetSilentAlarm(cancellationToken).PayLoad ?? originalSilentAlarm);
            if (originalSilentAlarm != _combiB30Settings.SilentAlarm)
            {
              Authorize(cancellationToken);
              SetSilentAlarm(cancellationToken);
              _combiB30Settings.SilentAlarm = (bool) (GetSilentAlarm(cancellationToken).PayLoad ?? originalSilentAlarm);
            }
          }

          // A final comparison with the wanted value decides the error line. Equals is used
          // because PayLoad is an object and is null when the read fails.
          if (!Equals(GetSilentAlarm(cancellationToken).PayLoad, originalSilentAlarm))
            errorMsg = errorMsg + ("   - " + TranslationManager.Translate("ErrorSaveSilentMode")) + "\r\n";

          if (cancellationToken.IsCancellationRequested)
            return "";
            
          // SetExternalInput sends the configured input type and reads it back; it returns true
          // only when the two match.
          if (!SetExternalInput(cancellationToken))
            errorMsg = errorMsg + ("   - " + TranslationManager.Translate("ErrorSaveExternalInput")) + "\r\n";

          // Time delay and confirmation window are written only when either was edited. Cancel,
          // authorize and Ap2 precede the write.
          if (_combiB30Settings.HasConfirmationWindowChanges || _combiB30Settings.HasTimeDelayChanges)
          {
            SendCancel(cancellationToken);
            Authorize(cancellationToken);
            SendAp2(cancellationToken);
            
            if (!SetTimeDelayAndConfirmationWindow(cancellationToken))
              errorMsg = errorMsg + ("   - " + TranslationManager.Translate("ErrorSaveOpeningDelay")) + "\r\n";
          }
          
          if (cancellationToken.IsCancellationRequested)
            return "";
          
          // The lock clock is set from the PC clock or from the configured date time. The
          // read-back value then replaces both date time fields, and a failed read adds
          // ErrorSaveDateTime.
          SetSystemDateTime(cancellationToken);
          var getSystemDateTimeTask = GetSystemDateTime(cancellationToken);

          if (!getSystemDateTimeTask.HasError)
          {
            _combiB30Settings.SystemDateTime = (DateTime)getSystemDateTimeTask.PayLoad;
            _combiB30Settings.CurrentSystemDateTime = (DateTime)getSystemDateTimeTask.PayLoad;
          }
          else
          {
            errorMsg = errorMsg + ("   - " + TranslationManager.Translate("ErrorSaveDateTime")) + "\r\n";
          }

          // Manager permissions are handled only for firmware version 2 and above. They are
          // written from the settings, read back and copied into the settings again. This error
          // line is added without translation.
          if (_combiB30Settings.LockFirmwareVersion >= 2)
          {
            var auth = new AuthorizationDto
            {
              ManagerIsAvailable = _combiB30Settings.ManagerIsAvailable,
              ManagerCanChangeTimeDelay = _combiB30Settings.ManagerCanAdjustTimeDelay,
              ManagerCanAdjustDualCode = _combiB30Settings.ManagerCanAdjustDualCode
            };
            SetAuthorization(auth, cancellationToken);
            var getAuthorizationTask = GetAuthorization(cancellationToken);
            if (!getAuthorizationTask.HasError)
            {
              auth = getAuthorizationTask.PayLoad as AuthorizationDto;
              if (auth != null)
              {
                _combiB30Settings.ManagerCanAdjustDualCode = auth.ManagerCanAdjustDualCode;
                _combiB30Settings.ManagerCanAdjustTimeDelay = auth.ManagerCanChangeTimeDelay;
                _combiB30Settings.ManagerIsAvailable = auth.ManagerIsAvailable;
              }
            }
            else
            {
              errorMsg += ("   - ErrorSaveAuthorization\r\n");
            }
          }

          // Refresh phase: cancel, authorize and Ap6 come before re-reading the time delay,
          // confirmation window and all user-code states, the same order LoadAllSettings uses.
          SendCancel(cancellationToken);
          Authorize(cancellationToken);
          SendAp6(cancellationToken);
            
          if (cancellationToken.IsCancellationRequested)
            return "";

          var getWindowDelayTask = GetTimeDelayAndConfirmationWindow(cancellationToken);
          if (!getWindowDelayTask.HasError)
          {
            // PayLoad is a list with the time delay at index 0 and the confirmation window at
            // index 1.
            _combiB30Settings.ConfirmationWindow = ((List<int>) getWindowDelayTask.PayLoad)[1];
            _combiB30Settings.TimeDelay = ((List<int>) getWindowDelayTask.PayLoad)[0];
          }
          // The change flags are cleared whether or not the read above succeeded, so a later save
          // skips the delay write unless the user edits again.
          _combiB30Settings.HasConfirmationWindowChanges = false;
          _combiB30Settings.HasTimeDelayChanges = false;
          // The list is cleared on the application's dispatcher thread and then refilled entry by
          // entry by GetUserCodeState below.
          Application.Current.Dispatcher.Invoke(new Action(() => _combiB30Settings.UserCodeSettings.Clear()));

          // Firmware below version 2, or a failed version read, re-reads user IDs 0 to 30; version
          // 2 and above reads 0 to 89. User 95 is read afterwards in both cases.
          var start = 31;
          var getVersionTaskResult = _combiB30CommonFunctions.GetVersionNumber(DeviceType.CombiB30, cancellationToken);
          if (!getVersionTaskResult.HasError && (long)getVersionTaskResult.PayLoad >= 2)
          {
            start = 90;
          }
          for (int i = 0; i < start; i++)
          {
            if (cancellationToken.IsCancellationRequested)
              return "";
            GetUserCodeState(i, cancellationToken);
          }

          GetUserCodeState(95, cancellationToken);
        }
        
        // Compares each re-read state with the target name recorded by SaveCodeStates. For
        // example, a target of Disabled that reads back Active adds a line for that user ID. This
        // loop also runs when the second dual mode read failed, and then it compares against the
        // list as SaveAllSettings left it.
        foreach (var userCode in _combiB30Settings.UserCodeSettings)
        {
          if (userCodeStates[userCode.UserId].Length > 0 && userCode.State.ToString() != userCodeStates[userCode.UserId])
          {
            errorMsg = errorMsg + ("   - UserCode: " + userCode.UserId.ToString() + "\r\n");
          }
        }
      }
      else
      {
        errorMsg = TranslationManager.Translate("NoProgrammingMode");
      }
      return errorMsg;
    }

    /// <summary>
    /// Reads the lock's dual mode. When it differs from the wanted value and the user-count rule
    /// allows it, the method authorizes, sends SetDualMode and stores the read-back value in the
    /// settings. It returns whether the first read succeeded, regardless of the write.
    /// </summary>
    private bool SendDualMode(CancellationToken cancellationToken, bool dualModeOriginal)
    {
      var result = false;
      var getDualModeTask = GetDualMode(cancellationToken);
      var originalDualMode = (bool)getDualModeTask.PayLoad;
      result = !getDualModeTask.HasError;

      // Turning dual mode on needs UserCount() of at least 2; turning it off is always allowed.
      // Because & binds tighter than ||, the test reads as (count >= 2 and wanted on) or wanted
      // off.
      if (_combiB30Settings.UserCount() >= 2 & dualModeOriginal || !dualModeOriginal)
      {
        if (dualModeOriginal != originalDualMode)
        {
          Authorize(cancellationToken);
          SetDualMode(cancellationToken);
          _combiB30Settings.DualMode = (bool) GetDualMode(cancellationToken).PayLoad;
        }
      }
      return result;
    }

    /// <summary>
    /// Applies state changes for edited user codes and writes the expected resulting state name
    /// into listTargetState at the user's ID. Entries that match no branch are skipped and keep
    /// their slot unchanged.
    /// </summary>
    private List<string> SaveCodeStates(CancellationToken cancellationToken, List<string> listTargetState)
    {
      UserCodeState userCodeStateAfterChange;
      foreach (var userCodeChanged in _combiB30Settings.UserCodeSettings.Where(userCode => userCode.HasChanges))
      {
        userCodeStateAfterChange = UserCodeState.Disabled;
        // The branches are checked in order. An Active entry flagged both Disable and Delete is
        // therefore disabled, not deleted. Enable and disable both use SendEnableDisableUserCode,
        // and SetUserCodeState then decides from the cached state whether to send.
        if (userCodeChanged.Disable && userCodeChanged.State == UserCodeState.Active)
        {
          SendCancel(cancellationToken);
          Authorize(cancellationToken);
          SendEnableDisableUserCode(cancellationToken);
          SetUserCodeState(userCodeChanged.UserId, UserCodeState.Disabled, cancellationToken);
          userCodeStateAfterChange = UserCodeState.Disabled;
        }
        else if (!userCodeChanged.Disable && userCodeChanged.State == UserCodeState.Disabled)
        {
          SendCancel(cancellationToken);
          Authorize(cancellationToken);
          SendEnableDisableUserCode(cancellationToken);
          SetUserCodeState(userCodeChanged.UserId, UserCodeState.Active, cancellationToken);
          userCodeStateAfterChange = UserCodeState.Active;
        }
        else if (userCodeChanged.Delete && userCodeChanged.State == UserCodeState.Active)
        {
          SendCancel(cancellationToken);
          Authorize(cancellationToken);
          SendDeleteUserCode(cancellationToken);
          SetUserCodeState(userCodeChanged.UserId, UserCodeState.Delete, cancellationToken);
          userCodeStateAfterChange = UserCodeState.Delete;
        }
        else if (userCodeChanged.Disable && userCodeChanged.State == UserCodeState.Delete)
        {
          SendCancel(cancellationToken);
          Authorize(cancellationToken);
          SendEnableDisableUserCode(cancellationToken);
          SetUserCodeState(userCodeChanged.UserId, UserCodeState.Disabled, cancellationToken);
          userCodeStateAfterChange = UserCodeState.Disabled;
        }
        else
        {
          userCodeStateAfterChange = UserCodeState.Active;
          continue;
        }
        // Each change ends with a cancel. The expected state name, such as Disabled, is then
        // stored for the verification loop in SaveAllSettings.
        SendCancel(cancellationToken);
        listTargetState[userCodeChanged.UserId] = userCodeStateAfterChange.ToString();
      }
      return listTargetState;
    }

    /// <summary>
    /// Decrypts a file written by ExportAuditToEncryptedFile with the same key and IV and loads it
    /// into the audit settings. Any failure, from a wrong key to a missing element, is shown in a
    /// message box. The file stream is closed in finally.
    /// </summary>
    public void ImportEncryptedAuditFile(string filePath)
    {
      var fsIn = new FileStream(filePath, FileMode.Open);

      var byteEncoder = new UnicodeEncoding();
      var encryptor = new RijndaelManaged();

      var key = byteEncoder.GetBytes((_p.ToString(CultureInfo.InvariantCulture)).Substring(0, 16));
      var iv = byteEncoder.GetBytes(_i);
      
      try
      {
        var cryStream = new CryptoStream(fsIn, encryptor.CreateDecryptor(key, iv), CryptoStreamMode.Read);

        var txtReader = new XmlTextReader(cryStream);
        // With no resolver set, external references inside the XML are not fetched while the
        // document loads.
        txtReader.XmlResolver = null;
        var doc = XDocument.Load(txtReader);
        DeserializeAuditEntries(doc);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
      finally
      {
        fsIn.Close();
      }
    }

    /// <summary>
    /// Formats other than the three listed do nothing.
    /// </summary>
    public void ExportAudit(string filePath, AuditFileFormat auditFileFormat)
    {
      switch (auditFileFormat)
      {
        case AuditFileFormat.Xml:

          ExportAuditToXml(filePath);
          break;
        case AuditFileFormat.EncryptedFile:
          ExportAuditToEncryptedFile(filePath);
          break;
        case AuditFileFormat.TextFile:
          ExportAuditToTextFile(filePath);
          break;
      }
    }

    /// <summary>
    /// Serializes the whole settings object as XML using its runtime type and encrypts it. The
    /// nested usings dispose the writer first and then the crypto stream, so the final padded block
    /// is flushed before the file closes.
    /// </summary>
    public void ExportSettings(string savePath)
    {
      var byteEncoder = new UnicodeEncoding();
      var encryptor = new RijndaelManaged();

      var key = byteEncoder.GetBytes((_p.ToString(CultureInfo.InvariantCulture)).Substring(0,16));
      var iv = byteEncoder.GetBytes(_i);
                         
      using (var fsEncrypt = File.Open(savePath, FileMode.Create))
      {  
        using (var encoder = new CryptoStream(fsEncrypt, encryptor.CreateEncryptor(key, iv), CryptoStreamMode.Write))
        {
          using (var writer = new StreamWriter(encoder))
          {               
            var serializer = new XmlSerializer(_combiB30Settings.GetType());
            serializer.Serialize(writer, _combiB30Settings);
          }
        }
        fsEncrypt.Close();
      }
    }

    /// <summary>
    /// Reads an encrypted file written by ExportSettings and copies selected fields into the
    /// current settings. User code entries and change flags are not taken over, and nothing is sent
    /// to the lock.
    /// </summary>
    public void ImportSettings(string loadPath)
    {
      var fsIn = new FileStream(loadPath, FileMode.Open);

      var byteEncoder = new UnicodeEncoding();
      var encryptor = new RijndaelManaged();

      var key = byteEncoder.GetBytes((_p.ToString(CultureInfo.InvariantCulture)).Substring(0, 16));
      var iv = byteEncoder.GetBytes(_i);

      try
      {
        var cryStream = new CryptoStream(fsIn, encryptor.CreateDecryptor(key, iv), CryptoStreamMode.Read);
        var serializer = new XmlSerializer(_combiB30Settings.GetType());
        // The serializer is built for the runtime type of the current settings, the same type
        // ExportSettings used, so the result can be cast back to the interface.
        var combisafeSettings = (ICombiB30Settings)serializer.Deserialize(cryStream);
        _combiB30Settings.CurrentSystemDateTime = combisafeSettings.CurrentSystemDateTime;

        // Dual mode from the file is rejected with a message when the current settings have a
        // UserCount() below 2; the remaining fields are still imported.
        if (_combiB30Settings.UserCount() < 2 && combisafeSettings.DualMode)
        {
          var messageErrorDualMode = TranslationManager.Translate("ErrorDualMode");
          MessageBox.Show(messageErrorDualMode);
        }
        else
        {
          _combiB30Settings.DualMode = combisafeSettings.DualMode;
        }

        _combiB30Settings.SynchronizeWithPcDateTime = combisafeSettings.SynchronizeWithPcDateTime;
        _combiB30Settings.SystemDateTime = combisafeSettings.SystemDateTime;
        _combiB30Settings.ConfirmationWindow = combisafeSettings.ConfirmationWindow;
        _combiB30Settings.TimeDelay = combisafeSettings.TimeDelay;
        _combiB30Settings.ExternalInputType = combisafeSettings.ExternalInputType;
        _combiB30Settings.SilentAlarm = combisafeSettings.SilentAlarm;
        _combiB30Settings.ManagerIsAvailable = combisafeSettings.ManagerIsAvailable;
        _combiB30Settings.ManagerCanAdjustTimeDelay = combisafeSettings.ManagerCanAdjustTimeDelay;
        _combiB30Settings.ManagerCanAdjustDualCode = combisafeSettings.ManagerCanAdjustDualCode;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
      finally
      {
        fsIn.Close();
      }
    }

    /// <summary>
    /// Reads the lock's configuration into the settings and reports progress as a percentage. It
    /// returns true when the time delay read succeeds and the rest runs without exception. If that
    /// first read fails, it returns false and leaves the other settings untouched.
    /// </summary>
    public bool LoadAllSettings(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)                     
    {
      try
      {
        // Version 1 reads 31 user IDs with a step maximum of 47; version 2 reads 90 with 102. Each
        // step reports 100 / max * cnt rounded to an int, so the first step on version 1 gives 100
        // / 47 * 1 ≈ 2.13, rounded to 2.
        var start = 31;
        var progressBarMax = 47.0;
        var cnt = 1;
        var getVersionTask = _combiB30CommonFunctions.GetVersionNumber(DeviceType.CombiB30, cancellationToken);
        // Defaults to 1 when the version can't be read, which also selects the smaller user range.
        _combiB30Settings.LockFirmwareVersion = 1;
        if (!getVersionTask.HasError)
          _combiB30Settings.LockFirmwareVersion = (long)getVersionTask.PayLoad;

        if (_combiB30Settings.LockFirmwareVersion >= 2)
        {
          start = 90;
          progressBarMax = 102.0;
        }

        SendCancel(cancellationToken);
        progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));

        //load data from lock
        
        var getDelayWindowTask = GetTimeDelayAndConfirmationWindow(cancellationToken);
        
        // The date time, permissions, external input and silent alarm are read only after the
        // delay read succeeded.
        if (!getDelayWindowTask.HasError)
        {
          var getLockDatetimeTask = GetSystemDateTime(cancellationToken);
          _combiB30Settings.SystemDateTime = (DateTime)getLockDatetimeTask.PayLoad;
          _combiB30Settings.CurrentSystemDateTime = (DateTime)getLockDatetimeTask.PayLoad;

          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          _combiB30Settings.ConfirmationWindow = ((List<int>)getDelayWindowTask.PayLoad)[1];
          _combiB30Settings.TimeDelay = ((List<int>)getDelayWindowTask.PayLoad)[0];

          if (_combiB30Settings.LockFirmwareVersion >= 2)
          {
            var getAuthorizationTask = GetAuthorization(cancellationToken);
            var auth = getAuthorizationTask.PayLoad as AuthorizationDto;
            if (auth != null)
            {
              _combiB30Settings.ManagerCanAdjustDualCode = auth.ManagerCanAdjustDualCode;
              _combiB30Settings.ManagerCanAdjustTimeDelay = auth.ManagerCanChangeTimeDelay;
              _combiB30Settings.ManagerIsAvailable = auth.ManagerIsAvailable;
            }
          }
          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          _combiB30Settings.ExternalInputType = (ExternalInputType)GetExternalInput(cancellationToken).PayLoad;
          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          _combiB30Settings.SilentAlarm = (bool) GetSilentAlarm(cancellationToken).PayLoad;
          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          // Cancel, authorize and Ap6 come before reading the user codes, the same order
          // SaveAllSettings uses when refreshing.
          SendCancel(cancellationToken);
          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          Authorize(cancellationToken);
          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          SendAp6(cancellationToken);
          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          Application.Current.Dispatcher.Invoke(new Action(() => _combiB30Settings.UserCodeSettings.Clear()));

          // One progress step per user ID, and one more for user 95 afterwards.
          for (int i = 0; i < start; i++)
          {
            GetUserCodeState(i, cancellationToken);
            progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          }

          GetUserCodeState(95, cancellationToken);
          progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          SendCancel(cancellationToken);
          _combiB30Settings.DualMode = (bool)GetDualMode(cancellationToken).PayLoad;

          progressChangedEventHandler(this,
            new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));

          SendCancel(cancellationToken);
          progressChangedEventHandler(this,
            new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
          _combiB30Settings.HasTimeDelayChanges = false;
          _combiB30Settings.HasConfirmationWindowChanges = false;
          return true;
        }
        progressChangedEventHandler(this, new ProgressChangedEventArgs(Convert.ToInt32((100.0 / progressBarMax) * cnt++), null));
        SendCancel(cancellationToken);
        return false;

      }
      catch (Exception e)
      {
        // Any exception, for example from casting a missing payload, is written to the console.
        // The method then sends a cancel and returns false.
        Console.WriteLine(e);
        SendCancel(cancellationToken);
        return false;
      }
    }

    /// <summary>
    /// Clears the audit data, reads the header values and then builds the configuration text.
    /// LoadAuditLockSettings reads the user code states already held in UserCodeSettings, so those
    /// come from an earlier load.
    /// </summary>
    public void LoadAuditHeader(CancellationToken cancellationToken)
    {
      _combiB30Settings.AuditSettings.Clear();
      LoadAuditHeaderInternal(cancellationToken);
      _combiB30Settings.AuditSettings.LockConfiguration = LoadAuditLockSettings(cancellationToken);
    }

    /// <summary>
    /// The WSA number read serves as the check that the lock answers. On success, the header, entry
    /// count and entries are loaded in that order, because GetAuditEntries is given the
    /// NumberOfAuditEntries that GetNumberOfAuditEntires stores.
    /// </summary>
    public void LoadAuditEntries(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)
    {
      if (GetWsaNumber(cancellationToken))
      {
        LoadAuditHeader(cancellationToken);
        GetNumberOfAuditEntires(cancellationToken);
        GetAuditEntries(_combiB30Settings.NumberOfAuditEntries, progressChangedEventHandler, cancellationToken);  
      }
      else
      {
        var errorMsg = TranslationManager.Translate("NoProgrammingMode");
        MessageBox.Show(errorMsg);
      }     
    }

    /// <summary>
    /// Reads the lock state with a 5-second wait and stores it in the application settings, where
    /// Authorize reads it. A cancelled task leaves HasError false and no message.
    /// </summary>
    public ITaskResult LoadLockState(CancellationToken cancellationToken)
    {
      var result = new TaskResult {HasError = false};

      if (_connections.CurrentConnection != null && _connections.IsConnected)
      {
        var connection = _connections.CurrentConnection;
        var loadLockState = new GetLockStateTask();
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(loadLockState);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 5));

        if (loadLockState.TaskResult == Result.Ok)
        {
          result.HasError = false;
          result.Message = loadLockState.ResultValue.ToString();
          _applicationSettings.LockState = loadLockState.ResultValue;
        }
        else if (loadLockState.TaskResult != Result.Cancelled) 
        {
          result.HasError = true;
          result.Message = "Error: Could not load lock state!";
        }

      }
      else
      {
        result.HasError = true;
        result.Message = "Connection is closed!";
      }
      return result;
    }
        
    /// <summary>
    /// Cancels pending input, then sends the connection's master PIN. It returns true only when
    /// that task reports Ok within one second.
    /// </summary>
    public bool SendMasterPin(CancellationToken cancellationToken)
    {
      SendCancel(cancellationToken);
      
      if (_connections.CurrentConnection != null && _connections.IsConnected)
      {
        var connection = _connections.CurrentConnection;
        var sendMasterPinTask = new SendMasterPinTask(connection.MasterPin);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(sendMasterPinTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (sendMasterPinTask.TaskResult == Result.Ok)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The audit data is cleared after the disconnect attempt, whether or not the attempt
    /// succeeded.
    /// </summary>
    public void SendDisconnectCommand(CancellationToken cancellationToken)
    {
      SendDisconnectCommandInternal(cancellationToken);
      _combiB30Settings.AuditSettings.Clear();
    }

    /// <summary>
    /// Reads the factory state for the given device. The task starts as Cancelled, so a timeout or
    /// cancellation leaves the initial error result. An Ok answer stores the raw value as PayLoad,
    /// and only FF or 1A clear HasError.
    /// </summary>
    public ITaskResult GetFactoryState(DeviceType device, CancellationToken cancellationToken)
    {
      var taskResult = new TaskResult()
      {
        HasError = true, Message = "Could not read factory state!"
      };

      if (_connections.CurrentConnection != null)
      {
        IConnection connection = _connections.CurrentConnection;
        var getFactoryStateTask = new GetFactoryStateTask((byte)device)
        {
          TaskResult = Result.Cancelled
        };
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getFactoryStateTask);
        ((IExecutionConnection)connection).Add(tasksDto);

        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 5));
        if (getFactoryStateTask.TaskResult == Result.Ok)
        {
          taskResult.PayLoad = getFactoryStateTask.ResultValue;

          if (getFactoryStateTask.ResultValue == "FF" || 
            getFactoryStateTask.ResultValue == "1A")
          {
            taskResult.HasError = false;
            taskResult.Message = "Get factory mode successful!";
          }
          else
          {
            taskResult.HasError = true;
            taskResult.Message = "Unknown factory state!";
          }
        }
        else if (getFactoryStateTask.TaskResult != Result.Cancelled)
        {
          taskResult.HasError = true;
          taskResult.Message = "Get factory mode failed!";
        }
      }
      return taskResult;
    }

    #region Private Functions
    
    /// <summary>
    /// Builds two views of the lock configuration: rows added to AuditSettings, and a text block
    /// with one padded label and value per line, each line ending in a comma. When the dual mode
    /// read fails, nothing else is read and the result is empty.
    /// </summary>
    private string LoadAuditLockSettings(CancellationToken cancellationToken)
    {
      // Three placeholder characters, so that the final cut of three characters returns an empty
      // string when no data was read.
      var lockSettings = new StringBuilder("___");
      var auditStatus = TranslationManager.Translate("AuditStateInactive");

      var taskResult = GetDualMode(cancellationToken);
      if (!taskResult.HasError)
      {

        if ((bool) taskResult.PayLoad)
        {
          auditStatus = TranslationManager.Translate("AuditStateActive");
        }

        _combiB30Settings.AuditSettings.AddSettingsConfiguration(
          TranslationManager.Translate("Dualcode"), auditStatus);

        var getTimeAndDelayWindowTask = GetTimeDelayAndConfirmationWindow(cancellationToken);
        if (!getTimeAndDelayWindowTask.HasError)
        {
          _combiB30Settings.AuditSettings.AddSettingsConfiguration(
            TranslationManager.Translate("TimeDelay"),
            ((List<int>) getTimeAndDelayWindowTask.PayLoad)[0].ToString());

          _combiB30Settings.AuditSettings.AddSettingsConfiguration(
            TranslationManager.Translate("ConfirmationWindow"),
            ((List<int>) getTimeAndDelayWindowTask.PayLoad)[1].ToString());
        }

        // A missing external input payload falls back to Exit. The translated name's last
        // character is cut off before it is used, both here and in the text block.
        var externalInput =
          TranslationManager.Translate(((ExternalInputType)(GetExternalInput(cancellationToken).PayLoad ?? ExternalInputType.Exit)).ToString());

        _combiB30Settings.AuditSettings.AddSettingsConfiguration
          (TranslationManager.Translate("AlarmConfigurationInput"), externalInput.Substring(0, externalInput.Length - 1));


        // Equals against true treats a failed or null read as inactive.
        var auditSilentAlarmStatus = TranslationManager.Translate("AuditStateInactive");
        if (Equals(GetSilentAlarm(cancellationToken).PayLoad, true))
        {
          auditSilentAlarmStatus = TranslationManager.Translate("AuditStateActive");
        }

        _combiB30Settings.AuditSettings.AddSettingsConfiguration
          (TranslationManager.Translate("SilentAlarm"), auditSilentAlarmStatus);


        _combiB30Settings.AuditSettings.AddSettingsConfiguration
          (TranslationManager.Translate("AuditUserCodes"), TranslationManager.Translate("Status"));

        // One row per user code, taken from the states already in UserCodeSettings. Delete and
        // Disabled map to their own labels; every other state maps to active.
        foreach (var userCode in _combiB30Settings.UserCodeSettings)
        {
          var userCodeState = TranslationManager.Translate("StatusAktive");

          if (userCode.State == UserCodeState.Delete)
          {
            userCodeState = TranslationManager.Translate("StatusGeloescht");
          }
          else if (userCode.State == UserCodeState.Disabled)
          {
            userCodeState = TranslationManager.Translate("StatusDisabled");
          }
          _combiB30Settings.AuditSettings.AddSettingsConfiguration
            (TranslationManager.Translate("User") + string.Format(" {0}", string.Format(" {0}", userCode.UserId + ":")), userCodeState);
        }

        // The text block is rebuilt from scratch, which drops the placeholder. The delay values
        // come from getTimeAndDelayWindowTask even when that read failed, and in that case its [0,
        // 0] payload is written.
        lockSettings = new StringBuilder();

        // {0,-30} left-aligns the label in 30 columns, so a line reads as the translated label,
        // padding, the value and a trailing comma.
        lockSettings.AppendLine(string.Format("{0,-30} {1},", TranslationManager.Translate("Dualcode"),
          auditStatus));

        lockSettings.AppendLine(string.Format("{0,-30} {1},", TranslationManager.Translate("TimeDelay"),
          ((List<int>) getTimeAndDelayWindowTask.PayLoad)[0]));

        lockSettings.AppendLine(string.Format("{0,-30} {1},", TranslationManager.Translate("ConfirmationWindow"),
          ((List<int>) getTimeAndDelayWindowTask.PayLoad)[1]));

        lockSettings.AppendLine(string.Format("{0,-30} {1},", TranslationManager.Translate("AlarmConfigurationInput"),
          externalInput.Substring(0, externalInput.Length - 1)));

        lockSettings.AppendLine(string.Format("{0,-30} {1},", TranslationManager.Translate("SilentAlarm"),
          auditSilentAlarmStatus));

        lockSettings.AppendLine(string.Format("{0,-30} {1},", TranslationManager.Translate("AuditUserCodes"),
          TranslationManager.Translate("Status")));

        foreach (var userCode in _combiB30Settings.UserCodeSettings)
        {
          var userCodeState = TranslationManager.Translate("StatusAktive");

          if (userCode.State == UserCodeState.Delete)
          {
            userCodeState = TranslationManager.Translate("StatusGeloescht");
          }
          else if (userCode.State == UserCodeState.Disabled)
          {
            userCodeState = TranslationManager.Translate("StatusDisabled");
          }

          lockSettings.AppendLine(string.Format("{0,-30} {1},",
            TranslationManager.Translate("User") + string.Format(" {0}", userCode.UserId + ":"),
            userCodeState));
        }
      }
      // AppendLine ends every line with a comma followed by Environment.NewLine, so cutting the
      // last 3 characters removes the final comma and the two-character line break on Windows.
      return lockSettings.ToString().Substring(0, lockSettings.ToString().Length - 3);
    }
    
    /// <summary>
    /// Picks the authorization step from the last loaded lock state: Ap when attempts remain,
    /// otherwise the master PIN, which sends its own cancel first.
    /// </summary>
    private void Authorize(CancellationToken cancellationToken)
    {
      if (_applicationSettings.LockState == LockState.RemainingAttempts)
      {
        SendAp(cancellationToken);
      }
      else
      {
        SendMasterPin(cancellationToken);
      }
    }
   
    /// <summary>
    /// Uses the same key and IV as the settings export. The audit XML from SerializeAuditEntries is
    /// written through a StreamWriter into the crypto stream, and disposing them in order flushes
    /// the last block.
    /// </summary>
    private void ExportAuditToEncryptedFile(string filePath)
    {
      var byteEncoder = new UnicodeEncoding();
      var encryptor = new RijndaelManaged();

      var key = byteEncoder.GetBytes((_p.ToString(CultureInfo.InvariantCulture)).Substring(0, 16));
      var iv = byteEncoder.GetBytes(_i);

      using (var fsEncrypt = System.IO.File.Open(filePath, FileMode.Create))
      {
        using (var encoder = new CryptoStream(fsEncrypt, encryptor.CreateEncryptor(key, iv), CryptoStreamMode.Write))
        {
          using (var writer = new StreamWriter(encoder))
          {
            var doc = SerializeAuditEntries();
            doc.Save(writer);
          }
        }
        fsEncrypt.Close();
      }
    }

    /// <summary>
    /// Writes the audit XML unencrypted; FileMode.Create overwrites any existing file.
    /// </summary>
    private void ExportAuditToXml(string filePath)
    {
      using (var fileStream = System.IO.File.Open(filePath, FileMode.Create))
      {
        using (var writer = new StreamWriter(fileStream))
        {
          var doc = SerializeAuditEntries();
          doc.Save(writer);
        }
      }
    }

    /// <summary>
    /// Plain-text report: header lines from AuditSettings, the lock configuration text, a column
    /// header row, then one fixed-width row per entry. Date, time, relative time and user are 20
    /// columns wide; event and payload are 50.
    /// </summary>
    private void ExportAuditToTextFile(string filePath)
    {
      var auditReport = new StringBuilder();
      auditReport.AppendLine(string.Format("{0} {1}", TranslationManager.Translate("LockSerialNumber"), _combiB30Settings.AuditSettings.LockSerialNumber));
      auditReport.AppendLine(string.Format("{0} {1}", TranslationManager.Translate("SoftwareId"), _combiB30Settings.AuditSettings.SoftwareId));
      auditReport.AppendLine(string.Format("{0} {1}", TranslationManager.Translate("BdeSerialNumber"), _combiB30Settings.AuditSettings.BdeSerialNumber));
      auditReport.AppendLine(string.Format("{0} {1}", TranslationManager.Translate("DateOfManufacture"), _combiB30Settings.AuditSettings.DateOfManufacture));
      auditReport.AppendLine(string.Format("{0} {1}", TranslationManager.Translate("OpeningCounter"), _combiB30Settings.AuditSettings.OpeningCounter));
      auditReport.AppendLine(string.Format("{0} {1}", TranslationManager.Translate("AuditDateTime"), _combiB30Settings.AuditSettings.ReadOutDateTime));
      auditReport.AppendLine();
      auditReport.AppendLine(_combiB30Settings.AuditSettings.LockConfiguration);
      auditReport.AppendLine();
      auditReport.Append(string.Format("{0,-20}", TranslationManager.Translate("AuditDate")));
      auditReport.Append(string.Format("{0,-20}", TranslationManager.Translate("AuditTime")));
      auditReport.Append(string.Format("{0,-20}", TranslationManager.Translate("AuditRelativeTime")));
      auditReport.Append(string.Format("{0,-20}", TranslationManager.Translate("AuditUserId")));
      auditReport.Append(string.Format("{0,-50}", TranslationManager.Translate("AuditEvent")));
      auditReport.Append(string.Format("{0,-50}", TranslationManager.Translate("AuditPayload")));
      auditReport.AppendLine();
      auditReport.AppendLine();

      foreach (IAuditEntry auditEntry in _combiB30Settings.AuditSettings.AuditEntries)
      {
        auditReport.Append(string.Format("{0,-20}", auditEntry.DateTime.ToShortDateString().ToString(TranslationManager.CurrentLanguage)));
        auditReport.Append(string.Format("{0,-20}", auditEntry.DateTime.ToShortTimeString().ToString(TranslationManager.CurrentLanguage)));
        auditReport.Append(string.Format("{0,-20}", auditEntry.RelativeDateTime));
        auditReport.Append(string.Format("{0,-20}", auditEntry.UserId));
        auditReport.Append(string.Format("{0,-50}", auditEntry.Event));
        auditReport.Append(string.Format("{0,-50}", auditEntry.Payload));
        auditReport.AppendLine();
      }

      // Write the string to a file.
      using (var file = new StreamWriter(filePath))
      {
        file.Write(auditReport.ToString());
      }
    }

    /// <summary>
    /// Rebuilds AuditSettings from imported audit XML. Each value comes from the first matching
    /// element under AuditSettings, so a missing element throws and the caller shows the message.
    /// Dates are parsed with the culture named in CultureName, the culture SerializeAuditEntries
    /// wrote them with. DateOfManufacture is not read back.
    /// </summary>
    private void DeserializeAuditEntries(XDocument xDocument)
    {
      _combiB30Settings.AuditSettings.Clear();
      var culture = new CultureInfo(xDocument.Descendants("AuditSettings").Elements("CultureName").First().Value, true);
      _combiB30Settings.AuditSettings.SoftwareId = int.Parse(xDocument.Descendants("AuditSettings").Elements("SoftwareId").First().Value);
      _combiB30Settings.AuditSettings.BdeSerialNumber = xDocument.Descendants("AuditSettings").Elements("BdeSerialNumber").First().Value;
      _combiB30Settings.AuditSettings.OpeningCounter = int.Parse(xDocument.Descendants("AuditSettings").Elements("OpeningCounter").First().Value);
      _combiB30Settings.AuditSettings.ReadOutDateTime =
        Convert.ToDateTime(
          xDocument.Descendants("AuditSettings").Elements("ReadOutDateTime").First().Value,
          culture);

      _combiB30Settings.AuditSettings.WsaNumber = int.Parse(xDocument.Descendants("AuditSettings").Elements("WsaNumber").First().Value);
      _combiB30Settings.AuditSettings.ProductionYear = int.Parse(xDocument.Descendants("AuditSettings").Elements("ProductionYear").First().Value);
      _combiB30Settings.AuditSettings.ProductionCalendarWeek = int.Parse(xDocument.Descendants("AuditSettings").Elements("ProductionCalendarWeek").First().Value);

      // LockConfiguration is kept as text and is also split on commas into configuration rows.
      var configurations = xDocument.Descendants("AuditSettings").Elements("LockConfiguration").First().Value;
      _combiB30Settings.AuditSettings.LockConfiguration = xDocument.Descendants("AuditSettings").Elements("LockConfiguration").First().Value;
      _combiB30Settings.AuditSettings.LockSerialNumber = xDocument.Descendants("AuditSettings").Elements("LockSerialNumber").First().Value;

      var cfg = configurations.Trim().Split(',');
      LoadFromCbeFileConfiguration(cfg);
    
      // Entries are rebuilt from EventId; the Event name element written by the export is not
      // read. RelativeDateTime is optional and stays empty when the entry lacks it.
      foreach (XElement auditEntry in xDocument.Descendants("AuditEntry"))
      {
        var dateTime = Convert.ToDateTime(auditEntry.Elements("DateTime").First().Value, culture);
        var relativeDateTime = "";

        foreach (XElement elementValue in auditEntry.Elements())
        {
          if (elementValue.Name == "RelativeDateTime")
            relativeDateTime = auditEntry.Elements("RelativeDateTime").First().Value;
        }

        
        var eventId = (AuditEvent)int.Parse(auditEntry.Elements("EventId").First().Value);
        var userId = int.Parse(auditEntry.Elements("UserId").First().Value);
        var sPayload = auditEntry.Elements("Payload").First().Value;
        _combiB30Settings.AuditSettings.AddAuditEntry(userId, dateTime, relativeDateTime, eventId, sPayload);
      }
    }

    /// <summary>
    /// Expects at least 38 comma-separated fields in fixed order: software ID, BDE serial number,
    /// time delay, confirmation window, external input, silent alarm, 30 user entries, dual mode,
    /// and lock engaged. Each field is split on ':'. Its trimmed first part plus ':' becomes the
    /// label, so " TimeDelay : 5" gives "TimeDelay:" and "5". Fields after the 38th are ignored.
    /// </summary>
    private void LoadFromCbeFileConfiguration(string[] configurations)
    {
      if (configurations.Length >= 38)
      {
      var softwareId = configurations[0].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(softwareId[0].Trim() + ":", softwareId[1].Trim());

      var bdeSerialNumber = configurations[1].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(bdeSerialNumber[0].Trim() + ":", bdeSerialNumber[1].Trim());

      var timeDelay = configurations[2].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(timeDelay[0].Trim() + ":", timeDelay[1].Trim());

      var confirmationWindow = configurations[3].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(confirmationWindow[0].Trim() + ":", confirmationWindow[1].Trim());

      var externalInput = configurations[4].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(externalInput[0].Trim() + ":", externalInput[1].Trim());

      var silentAlarm = configurations[5].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(silentAlarm[0].Trim() + ":", silentAlarm[1].Trim());

      var user01 = configurations[6].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user01[0].Trim() + ":", user01[1].Trim());

      var user02 = configurations[7].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user02[0].Trim() + ":", user02[1].Trim());

      var user03 = configurations[8].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user03[0].Trim() + ":", user03[1].Trim());

      var user04 = configurations[9].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user04[0].Trim() + ":", user04[1].Trim());

      var user05 = configurations[10].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user05[0].Trim() + ":", user05[1].Trim());

      var user06 = configurations[11].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user06[0].Trim() + ":", user06[1].Trim());

      var user07 = configurations[12].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user07[0].Trim() + ":", user07[1].Trim());

      var user08 = configurations[13].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user08[0].Trim() + ":", user08[1].Trim());

      var user09 = configurations[14].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user09[0].Trim() + ":", user09[1].Trim());

      var user10 = configurations[15].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user10[0].Trim() + ":", user10[1].Trim());

      var user11 = configurations[16].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user11[0].Trim() + ":", user11[1].Trim());

      var user12 = configurations[17].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user12[0].Trim() + ":", user12[1].Trim());

      var user13 = configurations[18].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user13[0].Trim() + ":", user13[1].Trim());

      var user14 = configurations[19].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user14[0].Trim() + ":", user14[1].Trim());

      var user15 = configurations[20].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user15[0].Trim() + ":", user15[1].Trim());

      var user16 = configurations[21].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user16[0].Trim() + ":", user16[1].Trim());

      var user17 = configurations[22].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user17[0].Trim() + ":", user17[1].Trim());

      var user18 = configurations[23].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user18[0].Trim() + ":", user18[1].Trim());

      var user19 = configurations[24].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user19[0].Trim() + ":", user19[1].Trim());

      var user20 = configurations[25].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user20[0].Trim() + ":", user20[1].Trim());

      var user21 = configurations[26].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user21[0].Trim() + ":", user21[1].Trim());

      var user22 = configurations[27].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user22[0].Trim() + ":", user22[1].Trim());

      var user23 = configurations[28].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user23[0].Trim() + ":", user23[1].Trim());

      var user24 = configurations[29].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user24[0].Trim() + ":", user24[1].Trim());

      var user25 = configurations[30].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user25[0].Trim() + ":", user25[1].Trim());

      var user26 = configurations[31].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user26[0].Trim() + ":", user26[1].Trim());

      var user27 = configurations[32].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user27[0].Trim() + ":", user27[1].Trim());

      var user28 = configurations[33].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user28[0].Trim() + ":", user28[1].Trim());

      var user29 = configurations[34].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user29[0].Trim() + ":", user29[1].Trim());

      var user30 = configurations[35].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(user30[0].Trim() + ":", user30[1].Trim());

      var dualMode = configurations[36].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(dualMode[0].Trim() + ":", dualMode[1].Trim());

      var lockIsEngaged = configurations[37].Split(':');
      _combiB30Settings.AuditSettings.AddSettingsConfiguration(lockIsEngaged[0].Trim() + ":", lockIsEngaged[1].Trim());
      }
      else
      {
        // Fewer than 38 fields produce a single error row instead of any configuration rows.
        _combiB30Settings.AuditSettings.AddSettingsConfiguration("Error :", "Import data");
      }
    }
            
    /// <summary>
    /// Builds an Export/Audit tree. AuditSettings holds the header values and the configuration
    /// text, and AuditEntries holds one AuditEntry per entry. Date times use the current UI
    /// language, whose name is stored in CultureName so DeserializeAuditEntries can parse them
    /// back; numbers use the invariant culture.
    /// </summary>
    private XDocument SerializeAuditEntries()
    {
      var serAuditEntries = new XDocument();

      var xml = new XElement("Export");
      serAuditEntries.Add(xml);
      var auditNode = new XElement("Audit");
      xml.Add(auditNode);
      var auditSettingsNode = new XElement("AuditSettings");
      auditNode.Add(auditSettingsNode);
      var auditEntriesNode = new XElement("AuditEntries");
      auditNode.Add(auditEntriesNode);

      auditSettingsNode.Add(new XElement("CultureName") { Value = TranslationManager.CurrentLanguage.Name});
      auditSettingsNode.Add(new XElement("LockSerialNumber") { Value = _combiB30Settings.AuditSettings.LockSerialNumber });
      auditSettingsNode.Add(new XElement("SoftwareId") { Value = _combiB30Settings.AuditSettings.SoftwareId.ToString(CultureInfo.InvariantCulture) });
      auditSettingsNode.Add(new XElement("BdeSerialNumber") { Value = _combiB30Settings.AuditSettings.BdeSerialNumber.ToString(CultureInfo.InvariantCulture) });
      auditSettingsNode.Add(new XElement("DateOfManufacture") { Value = _combiB30Settings.AuditSettings.DateOfManufacture.ToString(CultureInfo.InvariantCulture) });
      auditSettingsNode.Add(new XElement("OpeningCounter") { Value = _combiB30Settings.AuditSettings.OpeningCounter.ToString(CultureInfo.InvariantCulture) });
      auditSettingsNode.Add(new XElement("ReadOutDateTime") { Value = _combiB30Settings.AuditSettings.ReadOutDateTime.ToString(TranslationManager.CurrentLanguage) });
      auditSettingsNode.Add(new XElement("WsaNumber") { Value = _combiB30Settings.AuditSettings.WsaNumber.ToString(CultureInfo.InvariantCulture) });
      auditSettingsNode.Add(new XElement("ProductionYear") { Value = _combiB30Settings.AuditSettings.ProductionYear.ToString(CultureInfo.InvariantCulture) });
      auditSettingsNode.Add(new XElement("ProductionCalendarWeek") { Value = _combiB30Settings.AuditSettings.ProductionCalendarWeek.ToString(CultureInfo.InvariantCulture) });
      auditSettingsNode.Add(new XElement("LockConfiguration") { Value = _combiB30Settings.AuditSettings.LockConfiguration });

      foreach (IAuditEntry auditEntry in _combiB30Settings.AuditSettings.AuditEntries)
      {
        var auditEntryNode = new XElement("AuditEntry");
        auditEntriesNode.Add(auditEntryNode);
        auditEntryNode.Add(new XElement("DateTime") { Value = auditEntry.DateTime.ToString(TranslationManager.CurrentLanguage) });
        auditEntryNode.Add(new XElement("RelativeDateTime") { Value = auditEntry.RelativeDateTime });
        auditEntryNode.Add(new XElement("UserId") { Value = auditEntry.UserId.ToString(CultureInfo.InvariantCulture) });
        auditEntryNode.Add(new XElement("Event") { Value = auditEntry.Event.ToString() });
        auditEntryNode.Add(new XElement("EventId") { Value = ((int)auditEntry.Event).ToString(CultureInfo.InvariantCulture) });
        auditEntryNode.Add(new XElement("Payload") { Value = auditEntry.Payload.ToString(CultureInfo.InvariantCulture) });
      }
      return serAuditEntries;
    }

    /// <summary>
    /// Queues a disconnect with a 5-second wait. If the result isn't Ok, the same task and DTO are
    /// queued once more with a 1-second wait. The task starts as Cancelled, so a timeout counts as
    /// not Ok.
    /// </summary>
    private void SendDisconnectCommandInternal(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null && _connections.IsConnected)
      {
        IConnection connection = _connections.CurrentConnection;
        var sendDisconnectCmdTask = new DisconnectTask()
        {
          TaskResult = Result.Cancelled
        };

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(sendDisconnectCmdTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 5));

        if (sendDisconnectCmdTask.TaskResult != Result.Ok)
        {
          tasksDto.Add(sendDisconnectCmdTask);
          ((IExecutionConnection)connection).Add(tasksDto);
          tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));
        }
      }
    }

    /// <summary>
    /// Ap and the other command helpers down to SetNewPin share one pattern: queue a single task,
    /// wait up to one second, and leave the outcome unchecked. Where it matters, callers confirm
    /// the effect by reading the value back.
    /// </summary>
    private void SendAp(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        IConnection connection = _connections.CurrentConnection;
        var ap = new ApTask();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(ap);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (ap.TaskResult == Result.Ok)
        {

        }
      }
    }

    private void SendAp2(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var ap2 = new Ap2Task();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(ap2);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (ap2.TaskResult == Result.Ok)
        {

        }
      }
    }

    private void SendAp3(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var ap3 = new Ap3Task();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(ap3);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (ap3.TaskResult == Result.Ok)
        {

        }
      }
    }

    private void SendAp6(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var ap6 = new Ap6Task();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(ap6);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (ap6.TaskResult == Result.Ok)
        {

        }
      }
    }

    private void SendDeleteUserCode(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var deleteUserCode = new SendDeleteUserCodeTask();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(deleteUserCode);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (deleteUserCode.TaskResult == Result.Ok)
        {

        }
      }
    }

    private void SendEnableDisableUserCode(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var enableUserCode = new SendEnableDisableUserCodeTask();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(enableUserCode);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (enableUserCode.TaskResult == Result.Ok)
        {

        }
      }
    }

    /// <summary>
    /// Unlike the other helpers, this one presets and checks the DTO's Result instead of the
    /// task's. Many sequences begin with it, so each call adds up to one second of waiting.
    /// </summary>
    private void SendCancel(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var cancel = new SendCancelTask();
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Result = Result.Cancelled;
        tasksDto.Add(cancel);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (tasksDto.Result == Result.Ok)
        {

        }
      }
    }
   
    /// <summary>
    /// Sends one PIN value as an int. SaveAllSettings calls it twice after Ap3, first with the PIN
    /// and then with its confirmation.
    /// </summary>
    private void SetNewPin(int pin, CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var setNewPinTask = new SetNewPinTask(pin);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setNewPinTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (setNewPinTask.TaskResult == Result.Ok)
        {
          
        }
      }
    }

    /// <summary>
    /// Writes TimeDelay and ConfirmationWindow from the settings, then reads them back. It returns
    /// true only when index 0 equals the delay and index 1 equals the window. Both values are
    /// captured before sending, so the comparison uses what was sent.
    /// </summary>
    private bool SetTimeDelayAndConfirmationWindow(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var confirmationWindow = _combiB30Settings.ConfirmationWindow;
        var timeDelay = _combiB30Settings.TimeDelay;

        var setDelayWindow = new SetTimeDelayAndConfirmationWindowTask
          (_combiB30Settings.TimeDelay, _combiB30Settings.ConfirmationWindow);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setDelayWindow);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (setDelayWindow.TaskResult == Result.Ok)
        {

        }

        var result = GetTimeDelayAndConfirmationWindow(cancellationToken);
        var windowDelay = ((List<int>) result.PayLoad);
        if (windowDelay.Count >= 2)
        {
          if (windowDelay[0] == timeDelay && windowDelay[1] == confirmationWindow)
            return true;
        }
          
      }
      return false;
    }

    /// <summary>
    /// Reads the time delay and confirmation window with a 3-second wait. On failure, HasError is
    /// set and PayLoad is [0, 0], so callers that index the list still get two values. With no
    /// connection, PayLoad stays null.
    /// </summary>
    private ITaskResult GetTimeDelayAndConfirmationWindow(CancellationToken cancellationToken)
    {
      var result = new TaskResult();
      result.HasError = true;

      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getDelayWindow = new GetTimeDelayAndConfirmationWindow() { TaskResult = Result.Cancelled };
        
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getDelayWindow);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 3));

        if (getDelayWindow.TaskResult == Result.Ok)
        {
          var readDelayWindow = getDelayWindow.ResultValue;
          
          result.HasError = false;
          result.Message = "Get time delay and confirmation window successful!";
          result.PayLoad = readDelayWindow;
        }
        else
        {
          result.HasError = true;
          result.Message = "Get time delay and confirmation window failed!";
          result.PayLoad = new List<int>(){0,0}; 
        }
      }
      return result;
    }

    /// <summary>
    /// Reads audit entries 1 to numberOfAuditEntries one at a time, waiting on each without a
    /// timeout, and adds each to AuditSettings. Progress reports the entry index, not a percentage.
    /// Relative times are computed after the loop, but cancellation between entries returns before
    /// that step.
    /// </summary>
    private void GetAuditEntries(int numberOfAuditEntries, ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)
    {
      // These hold the last successfully parsed user and time, and failed entries are added with
      // them. Before any success they are 999 and DateTime's default value.
      var userId = 999;
      var auditEventDateTime = new DateTime();

      try
      {
        if (_connections.CurrentConnection != null)
        {
          IConnection connection = _connections.CurrentConnection;
          for (var i = 1; i <= numberOfAuditEntries; i++)
          {
            if (cancellationToken.IsCancellationRequested)
            {
              return;
            }

            var loadDto = new CombiBTasksDto(cancellationToken);
            var getAuditEntryTask = new GetAuditEntryTask(i) {TaskResult = Result.Cancelled};
            loadDto.Add(getAuditEntryTask);
            ((IExecutionConnection)connection).Add(loadDto);
            loadDto.WaitingTask.Wait();

            if (getAuditEntryTask.TaskResult == Result.Ok)
            {
              try
              {
                var result = getAuditEntryTask.ResultValue;
                // Entry layout in ASCII digits: user 0-1, hour 2-3, minute 4-5, day 6-7, month
                // 8-9, year offset 10-11 (added to 2013), event 12-14, attempts 15-18. For
                // example, user 03, time 14 30, event 022 and attempts 0102 give user 3 at 14:30,
                // event 22 and attempts 102.
                userId = int.Parse(Encoding.ASCII.GetString(result.GetRange(0, 2).ToArray()));
                var hour = int.Parse(Encoding.ASCII.GetString(result.GetRange(2, 2).ToArray()));
                var minute = int.Parse(Encoding.ASCII.GetString(result.GetRange(4, 2).ToArray()));
                var day = int.Parse(Encoding.ASCII.GetString(result.GetRange(6, 2).ToArray()));
                var month = int.Parse(Encoding.ASCII.GetString(result.GetRange(8, 2).ToArray()));
                var year = int.Parse(Encoding.ASCII.GetString(result.GetRange(10, 2).ToArray()));
                auditEventDateTime = new DateTime(2013 + year, month, day, hour, minute, 0);
                var auditEvent = int.Parse(Encoding.ASCII.GetString(result.GetRange(12, 3).ToArray()));
                var attemptsOev = int.Parse(Encoding.ASCII.GetString(result.GetRange(15, 4).ToArray()));
                var payload = string.Empty;
              
                if (auditEvent == 22 || auditEvent == 44) // 22 -> CoreTask_WRONG_PIN_ATTEMPT 44 -> CoreTask_INTERLOCK_PIN_ATTEMP
                {
                  // Attempts are padded to four digits and split into two pairs: 102 becomes 0102,
                  // giving OEV: 01 OEBZ: 02.
                  payload = "OEV: " + attemptsOev.ToString("D4").Substring(0, 2) + " OEBZ: " + attemptsOev.ToString("D4").Substring(2, 2);
                }

                _combiB30Settings.AuditSettings.AddAuditEntry(userId, auditEventDateTime, "", (AuditEvent) auditEvent, payload);
              }
              catch (Exception ex)
              {
                // A parse or date error still adds a placeholder entry, so each index read from
                // the lock adds exactly one entry.
                _combiB30Settings.AuditSettings.AddAuditEntry(userId, auditEventDateTime, "", AuditEvent.CoreTask_EVENT_LOG_MESSAGE, "An error occurrd while converting audit entry");
                Console.WriteLine(ex);
              }
            }
            else
            {
              //fix missing entry
              _combiB30Settings.AuditSettings.AddAuditEntry(userId, auditEventDateTime, "", AuditEvent.CoreTask_EVENT_LOG_MESSAGE, "Error in Audit events reading!" );
              Console.WriteLine("Error in Audit events reading!");
            }
            progressChangedEventHandler(this, new ProgressChangedEventArgs(i, null));
          }
          CalculateRelativeDateTime(cancellationToken); 
        }
      }
      catch (Exception ex)
      {
        _combiB30Settings.AuditSettings.AddAuditEntry(userId, auditEventDateTime, "", AuditEvent.CoreTask_EVENT_LOG_MESSAGE, "An error occurrd while converting audit entry");
        Console.WriteLine(ex);
      }
    }

    /// <summary>
    /// Finds where the entry dates go backwards, and if the lock clock is more than 3 hours off the
    /// PC clock, sets RelativeDateTime for entries from that point on. The value is PC now minus
    /// (lock now minus entry time). For example, if the lock reads 10:00 and an entry is stamped
    /// 08:00, the entry shows PC now minus two hours. Within 3 hours, relative times stay empty.
    /// </summary>
    private void CalculateRelativeDateTime(CancellationToken cancellationToken)
    {
      var entryIndex = 0;
      // The index runs from the last entry down to 1, comparing each entry with the one before it.
      // With times 09:00, 10:00, 08:00, 08:30, the first match is 10:00 > 08:00 at index 2, which
      // becomes entryIndex.
      for (var index = _combiB30Settings.AuditSettings.AuditEntries.Count() - 1; index >= 1; index--)
      {
        var currentAuditEntryDate = _combiB30Settings.AuditSettings.AuditEntries[index - 1].DateTime;
        var nextAuditEntryDate = _combiB30Settings.AuditSettings.AuditEntries[index].DateTime;

        if (currentAuditEntryDate > nextAuditEntryDate)
        {
          entryIndex = index;
          break;
        }
      }
      var lockDateTime = GetSystemDateTime(cancellationToken);
      if (!lockDateTime.HasError)
      {
        var dateTime = (DateTime) lockDateTime.PayLoad;
        // The accepted window is PC now plus or minus 3 hours; a lock time inside it leaves the
        // entries' own timestamps as the only times shown.
        var currentComputerDateTime = DateTime.Now.AddHours(-3);
        var maxComputerDateTime = DateTime.Now.AddHours(3);
        if (dateTime < currentComputerDateTime || dateTime > maxComputerDateTime)
        {
          //Lock date is still set to factory default make it fit
          if (dateTime.Year == 2000)
          {
            // Adding 13 years moves a lock clock at 2000 to 2013, the same base year
            // GetAuditEntries adds to each entry's two-digit year.
            dateTime = dateTime.AddYears(13);
          }
          //fix missing events
          if (entryIndex != 0)
          {
            // With a backward jump found, only entries from the jump onward get a relative time.
            // entryIndex 0 means no jump was found, and then the else branch covers every entry.
            for (var index = entryIndex; index < _combiB30Settings.AuditSettings.AuditEntries.Count(); index++)
            {
              var currentAuditEntryDate = _combiB30Settings.AuditSettings.AuditEntries[index].DateTime;
              var correctionVector = dateTime.Ticks - currentAuditEntryDate.Ticks;
              // Subtracting the tick offset from DateTime.Now places the entry as far before now
              // as it was before the lock's clock. The result is formatted as dd-MM-yyyy H:mm.
              var calculatedDateTime = DateTime.Now.AddTicks(-correctionVector);
              _combiB30Settings.AuditSettings.AuditEntries[index].RelativeDateTime = string.Format("{0:dd-MM-yyyy H:mm}", calculatedDateTime);
            }
          }
          else
          {
            for (var index = 0; index < _combiB30Settings.AuditSettings.AuditEntries.Count(); index++)
            {
              var currentAuditEntryDate = _combiB30Settings.AuditSettings.AuditEntries[index].DateTime;
              var correctionVector = dateTime.Ticks - currentAuditEntryDate.Ticks;
              var calculatedDateTime = DateTime.Now.AddTicks(-correctionVector);
              _combiB30Settings.AuditSettings.AuditEntries[index].RelativeDateTime = string.Format("{0:dd-MM-yyyy H:mm}", calculatedDateTime);
            }  
          }
          
        }
      }
    }

    /// <summary>
    /// Stores the lock's entry count; a failed read stores 1, so one entry read is still attempted.
    /// It waits without a timeout, and exceptions only go to the console.
    /// </summary>
    private void GetNumberOfAuditEntires(CancellationToken cancellationToken)
    {
      try
      {
        if (_connections.CurrentConnection != null)
        {
          IConnection connection = _connections.CurrentConnection;
          var getNumberOfAuditEntries = new GetNumberOfAuditEntries()
          {
            TaskResult = Result.Cancelled
          };

          var tasksDto = new CombiBTasksDto(cancellationToken);
          tasksDto.Add(getNumberOfAuditEntries);
          ((IExecutionConnection)connection).Add(tasksDto);
          tasksDto.WaitingTask.Wait();

          if (getNumberOfAuditEntries.TaskResult == Result.Ok)
          {
            _combiB30Settings.NumberOfAuditEntries = getNumberOfAuditEntries.ResultValue;
          }
          else
          {
            _combiB30Settings.NumberOfAuditEntries = 1;
          }
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }

    /// <summary>
    /// Reads one user ID's state and appends a setting for it on Ok. Any other result or state
    /// value adds nothing, so UserCodeSettings holds only the IDs the lock reported as active,
    /// disabled or deleted.
    /// </summary>
    private void GetUserCodeState(int userId, CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        IConnection connection = _connections.CurrentConnection;
        var getUserCodeState = new GetUserCodeStateTask(userId);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getUserCodeState);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getUserCodeState.TaskResult == Result.Ok)
        {
          switch (getUserCodeState.ResultValue)
          {
            case ResultValueUserCodeState.Active:
              _combiB30Settings.AddUserCodeSetting(userId, UserCodeState.Active);
              break;
            case ResultValueUserCodeState.Disabled:
              _combiB30Settings.AddUserCodeSetting(userId, UserCodeState.Disabled);
              break;
            case ResultValueUserCodeState.Deleted:
              _combiB30Settings.AddUserCodeSetting(userId, UserCodeState.Delete);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Sends the state command only for transitions allowed by the cached state: Active from
    /// Disabled, Disabled from Active or Delete, and Delete from any state. The task carries only
    /// the user ID; the cached entry is looked up by that ID.
    /// </summary>
    private void SetUserCodeState(int userId, UserCodeState userCodeState, CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null
        && ((userCodeState == UserCodeState.Active && _combiB30Settings.UserCodeSettings.Where(userCode => userCode.UserId == userId).FirstOrDefault().State == UserCodeState.Disabled)
        || (userCodeState == UserCodeState.Disabled && _combiB30Settings.UserCodeSettings.Where(userCode => userCode.UserId == userId).FirstOrDefault().State == UserCodeState.Active)
        || userCodeState == UserCodeState.Delete
        || (userCodeState == UserCodeState.Disabled && _combiB30Settings.UserCodeSettings.Where(userCode => userCode.UserId == userId).FirstOrDefault().State == UserCodeState.Delete)))
      {
        IConnection connection = _connections.CurrentConnection;
        var setUserCodeState = new SetUserCodeStateTask(userId);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setUserCodeState);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (setUserCodeState.TaskResult == Result.Ok)
        {
          
        }
      }
    }

    /// <summary>
    /// HasError stays true unless the task reports Ok, and PayLoad is then null. Several callers
    /// handle that with ?? or Equals.
    /// </summary>
    private ITaskResult GetSilentAlarm(CancellationToken cancellationToken)
    {
      var taskResult = new TaskResult { HasError = true };

      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getSilentAlarm = new GetSilentAlarmTask();
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getSilentAlarm);
        ((IExecutionConnection)connection).Add(tasksDto);

        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));
        if (getSilentAlarm.TaskResult == Result.Ok)
        {
          taskResult.HasError = false;
          taskResult.PayLoad = getSilentAlarm.ResultValue;
        }
      }
      return taskResult;
    }

    private void SetSilentAlarm(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var setSilentAlarm = new SetSilentAlarmTask();
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setSilentAlarm);
        ((IExecutionConnection)connection).Add(tasksDto);

        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));
        if (setSilentAlarm.TaskResult == Result.Ok)
        {

        }
      }
    }

    private ITaskResult GetExternalInput(CancellationToken cancellationToken)
    {
      var taskResult = new TaskResult() { HasError = true };

      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getExternalInput = new GetExternalInputConfigurationTask();
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getExternalInput);
        ((IExecutionConnection)connection).Add(tasksDto);

        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));
        if (getExternalInput.TaskResult == Result.Ok)
        {
          taskResult.HasError = false;

          if (getExternalInput.ResultValue == (byte)ExternalInputType.Exit)
          {
            taskResult.PayLoad = ExternalInputType.Exit; //Error history 0x46 returned from lock
          }
          else
          {
            taskResult.PayLoad = (ExternalInputType) getExternalInput.ResultValue;  
          }
          
        }
        else
        {
          taskResult.HasError = true;
          taskResult.Message = "Get external input failed!";
        }
      }
      return taskResult;
    }

    /// <summary>
    /// Sends the configured input type as a byte and verifies it by reading it back. It returns
    /// false on a send failure, a read failure or a mismatch.
    /// </summary>
    private bool SetExternalInput(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var setExternalInput =
          new SetExternalInputConfigurationTask((byte) _combiB30Settings.ExternalInputType);
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setExternalInput);
        ((IExecutionConnection)connection).Add(tasksDto);

        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));
        if (setExternalInput.TaskResult == Result.Ok)
        {
          var taskResult = GetExternalInput(cancellationToken);
          if (!taskResult.HasError)
          {
            if ((ExternalInputType)taskResult.PayLoad == _combiB30Settings.ExternalInputType)
              return true;  
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Checks the DTO's Result rather than the task's. On failure PayLoad is false; with no
    /// connection it stays null.
    /// </summary>
    private ITaskResult GetDualMode(CancellationToken cancellationToken)
    {
      var taskResult = new TaskResult { HasError = true };

      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getDualMode = new GetDualModeTask();
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getDualMode);
        ((IExecutionConnection)connection).Add(tasksDto);

        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));
        if (tasksDto.Result == Result.Ok)
        {
          var dualMode = getDualMode.ResultValue;

          taskResult.HasError = false;
          taskResult.PayLoad = dualMode;
        }
        else
        {
          taskResult.HasError = true;
          taskResult.PayLoad = false;
        }
      }
      return taskResult;
    }

    /// <summary>
    /// On success PayLoad is the task's value; otherwise it is false. That is why callers use "as
    /// AuthorizationDto" and check for null.
    /// </summary>
    private ITaskResult GetAuthorization(CancellationToken cancellationToken)
    {
      var taskResult = new TaskResult { HasError = true };

      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getAuthorization = new GetAuthorizationTask();
        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getAuthorization);
        ((IExecutionConnection)connection).Add(tasksDto);

        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));
        if (tasksDto.Result == Result.Ok)
        {
          var authorization = getAuthorization.ResultValue;

          taskResult.HasError = false;
          taskResult.PayLoad = authorization;
        }
        else
        {
          taskResult.HasError = true;
          taskResult.PayLoad = false;
        }
      }
      return taskResult;
    }

    /// <summary>
    /// Parses the lock's 14-character time text with the pattern HHmmssddMMyyyy (hour, minute,
    /// second, day, month, four-digit year) and the current culture. A null text or a parse failure
    /// leaves HasError true.
    /// </summary>
    private ITaskResult GetSystemDateTime(CancellationToken cancellationToken)
    {
      var taskResult = new TaskResult() { HasError = true };

      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getSystemDateTime = new GetLockDateTimeTask();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getSystemDateTime);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (tasksDto.Result == Result.Ok)
        {
          string lockDate = getSystemDateTime.ResultValue;

          if (lockDate != null)
          {
            try
            {
              taskResult.HasError = false;
              taskResult.PayLoad = DateTime.ParseExact(lockDate, "HHmmssddMMyyyy", null);
            }
            catch (Exception)
            {
              taskResult.HasError = true;
            }
          }
        }
      }
      return taskResult;
    }

    /// <summary>
    /// With SynchronizeWithPcDateTime set, the PC's current time is sent; otherwise the edited
    /// SystemDateTime is sent.
    /// </summary>
    private void SetSystemDateTime(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        SetLockDateTimeTask setSystemDateTimeTask;
        if (_combiB30Settings.SynchronizeWithPcDateTime)
        {
          setSystemDateTimeTask = new SetLockDateTimeTask(DateTime.Now);
        }
        else
        {
          setSystemDateTimeTask = new SetLockDateTimeTask(_combiB30Settings.SystemDateTime);
        }

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setSystemDateTimeTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (tasksDto.Result == Result.Ok)
        {
        }
      }
    }

    /// <summary>
    /// The task carries no value; SendDualMode calls it only when the lock's mode differs from the
    /// wanted one.
    /// </summary>
    private void SetDualMode(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var setDualModeTask = new SetDualModeTask();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setDualModeTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (tasksDto.Result == Result.Ok)
        {
        }
      }
    }

    /// <summary>
    /// Sends all three manager flags in one task; SaveAllSettings reads them back afterwards.
    /// </summary>
    private void SetAuthorization(AuthorizationDto authorization, CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var setAuthorizationTask = new SetAuthorizationTask(authorization);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(setAuthorizationTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (tasksDto.Result == Result.Ok)
        {
        }
      }
    }

    /// <summary>
    /// Reads the header fields one by one; a failed read keeps whatever value AuditSettings already
    /// holds. The serial number joins week D2, year D2, WSA number D7 and BGR number D3, so week 7,
    /// year 21, WSA 1234 and BGR 5 give 07210001234005.
    /// </summary>
    private void LoadAuditHeaderInternal(CancellationToken cancellationToken)
    {
      GetProductionYear(cancellationToken);
      GetBgrNumber(cancellationToken);
      GetProductionCalendarWeek(cancellationToken);
      GetSoftwareId(cancellationToken);
      GetBdeSerialNumber(cancellationToken);
      GetOpeningCounter(cancellationToken);
      GetWsaNumber(cancellationToken);
      // The read-out time is the PC's clock at the moment of the read, not the lock's clock.
      _combiB30Settings.AuditSettings.ReadOutDateTime = DateTime.Now;
      _combiB30Settings.AuditSettings.LockSerialNumber =
        string.Format("{0}{1}{2}{3}", _combiB30Settings.AuditSettings.ProductionCalendarWeek.ToString("D2"),
          _combiB30Settings.AuditSettings.ProductionYear.ToString("D2"),
          _combiB30Settings.AuditSettings.WsaNumber.ToString("D7"),
          _combiB30Settings.AuditSettings.BgrNumber.ToString("D3"));
    }

    /// <summary>
    /// Returns whether the WSA number was read, and LoadAuditEntries uses this as its
    /// programming-mode check. The task is preset to Cancelled, so a timeout returns false.
    /// </summary>
    private bool GetWsaNumber(CancellationToken cancellationToken)
    {
      bool result = false;
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getWsaNumberTask = new GetWsaNumberTask((byte)DeviceType.CombiB30)
        {
          TaskResult = Result.Cancelled
        };

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getWsaNumberTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getWsaNumberTask.TaskResult == Result.Ok)
        {
          result = true;
          _combiB30Settings.AuditSettings.WsaNumber = getWsaNumberTask.ResultValue;
        }
      }
      return result;
    }

    /// <summary>
    /// This and the header getters below share one pattern: one task, a one-second wait, and the
    /// value stored only on Ok.
    /// </summary>
    private void GetProductionYear(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getProductionYearTask = new GetProductionYearTask((byte)DeviceType.CombiB30);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getProductionYearTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getProductionYearTask.TaskResult == Result.Ok)
        {
          _combiB30Settings.AuditSettings.ProductionYear = getProductionYearTask.ResultValue;
        }
      }
    }

    private void GetBgrNumber(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getBgrNumberTask = new GetBgrNumberTask((byte)DeviceType.CombiB30);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getBgrNumberTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getBgrNumberTask.TaskResult == Result.Ok)
        {
          _combiB30Settings.AuditSettings.BgrNumber = getBgrNumberTask.ResultValue;
        }
      }
    }

    private void GetProductionCalendarWeek(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getProductionCalendarWeekTask = new GetProductionCalendarWeekTask((byte)DeviceType.CombiB30);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getProductionCalendarWeekTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getProductionCalendarWeekTask.TaskResult == Result.Ok)
        {
          _combiB30Settings.AuditSettings.ProductionCalendarWeek = getProductionCalendarWeekTask.ResultValue;
        }
      }
    }

    private void GetSoftwareId(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getSoftwareIdTask = new GetSoftwareIdTask((byte)DeviceType.CombiB30);

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getSoftwareIdTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getSoftwareIdTask.TaskResult == Result.Ok)
        {
          _combiB30Settings.AuditSettings.SoftwareId = getSoftwareIdTask.ResultValue;
        }
      }
    }

    private void GetBdeSerialNumber(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getBdeSerialNumberTask = new GetBdeSerialNumberTask();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getBdeSerialNumberTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getBdeSerialNumberTask.TaskResult == Result.Ok)
        {
          _combiB30Settings.AuditSettings.BdeSerialNumber = getBdeSerialNumberTask.ResultValue;
        }
      }
    }

    private void GetOpeningCounter(CancellationToken cancellationToken)
    {
      if (_connections.CurrentConnection != null)
      {
        var connection = _connections.CurrentConnection;
        var getOpeningCounterTask = new GetOpeningCounterTask();

        var tasksDto = new CombiBTasksDto(cancellationToken);
        tasksDto.Add(getOpeningCounterTask);
        ((IExecutionConnection)connection).Add(tasksDto);
        tasksDto.WaitingTask.Wait(new TimeSpan(0, 0, 1));

        if (getOpeningCounterTask.TaskResult == Result.Ok)
        {
          _combiB30Settings.AuditSettings.OpeningCounter = getOpeningCounterTask.ResultValue;
        }
      }
    }
    #endregion
  }
}
