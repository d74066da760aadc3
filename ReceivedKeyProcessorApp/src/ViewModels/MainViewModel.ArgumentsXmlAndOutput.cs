using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Versioning;
using System.Xml.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using ReceivedKeyProcessorApp.Application.Contracts.Services;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;
using ReceivedKeyProcessorApp.Helpers;
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Services;
using log4net;
using Newtonsoft.Json.Linq;

namespace ReceivedKeyProcessorApp.ViewModels
{
  using Application = System.Windows.Application;

    /// <summary>
    /// Primary viewModel for the application
    /// </summary>
	public partial class MainViewModel : ObservableObject
	{

		#region PutTaskDelay

  /// <summary>
  /// Polls every 2 seconds until ekms2 exits or prints a completion line. It then disposes the
  /// process, clears the stop event and re-enables Run.
  /// </summary>
  private async Task PutTaskDelay()
  {
    try
    {
      System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
      {
        AddListboxResult("DEBUG: Worker_DoWork started");
      });

      /* Continuous receive: the receive task with a positive session timeout. The 10-minute
         ceiling below does not apply then; ekms2 ends the session on its own timeout. */
      int rxSessionTimeoutSeconds = 0;
      // Evaluated once when the wait starts. An unparsable or non-positive setting keeps the
      // 10-minute ceiling for the whole run.
      bool continuousReceive = SelectedTask?.Id == TasksEnum.TEST_RECEIVE
        && int.TryParse(ReceiveSessionTimeoutSeconds, out rxSessionTimeoutSeconds)
        && rxSessionTimeoutSeconds > 0;

      if (continuousReceive)
      {
        System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
        {
          AddListboxResult($"Continuous receive enabled; keeps listening across disconnects and per-key EOTs, ends after {rxSessionTimeoutSeconds} s of inactivity. Press Cancel to abort.");
        });
      }

      var start = DateTime.Now;
      bool done = false;

      while (!done)
			{
				await Task.Delay(2000);

        // Cancel clears processEkms before awaiting this method, so this path returns after one
        // 2-second delay without touching the buttons again.
        if (this.processEkms == null)
        {
          return;
        }

        bool exited = false;
        // HasExited throws when the process was disposed or never started. That case counts as
        // exited, so the loop still releases everything.
        try { exited = this.processEkms.HasExited; } catch { exited = true; }
        // Contains compares whole entries, so the completion line must match exactly. A line that
        // only includes this text does not end the wait.
        if (exited || ListboxResults.Contains("EKMS Exit")
            || ListboxResults.Contains("Operation completed successfully."))
				{
					/* Process exited or reported completion: release it and re-enable the buttons. */
					this.processEkms?.Dispose();
					this.processEkms = null;
          CleanupRxStopEvent();
          CanRunExecute = true;
					done = true;
				}
        else if (!continuousReceive)
        {
          // 10-minute ceiling, skipped for continuous receive because that mode is
          // expected to idle for long periods.
          if ((DateTime.Now - start).TotalSeconds > 600)
				{
					// Safety net: 10 minutes elapsed without the completion banner.
					// Force-reenable so the user is never deadlocked, and surface the timeout so
					// the operator knows to investigate rather than importing an incomplete output file.
					System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
					{
						AddListboxResult("ERROR: EKMS2 did not report completion within the timeout; proceeding may import incomplete output.");
					});
					this.processEkms?.Dispose();
					this.processEkms = null;
          CleanupRxStopEvent();
          CanRunExecute = true;
					done = true;
        }
				}
      }
    }
		catch (Exception ex)
		{
			// Any failure in the wait still frees the process and re-enables Run, so the buttons
			// are not left disabled.
			log.Debug(ex);
			processEkms?.Dispose();
			processEkms = null;
      CleanupRxStopEvent();
      CanRunExecute = true;
    }
	}

  #endregion

  #region Build Argument List

  private string BuildArgumentList()
		{
      string argumentString = string.Empty;

      // Add initial logging
      System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
      {
        AddListboxResult("DEBUG: BuildArgumentList started");
      });

      // An empty string is returned whenever a required selection is missing, after the error is
      // logged and a warning is shown.
      if (SelectedTask == null)
      {
 					System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
 					{
						AddListboxResult("ERROR: SelectedTask is null");
					});
        MessageBox.Show("Task not selected", "Exiting", MessageBoxButton.OK, MessageBoxImage.Warning);
        return string.Empty;
      }

      if (SelectedTask.Name == null)
      {
 					System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
						{
							AddListboxResult("ERROR: SelectedTask.Name is null");
						});
        MessageBox.Show("Task not selected", "Exiting", MessageBoxButton.OK, MessageBoxImage.Warning);
        return string.Empty;
      }

      // Every argument ends in a space so the next one can be appended directly. For task alias A
      // and protocol alias B the string starts "-tasks A -protocol B ".
      argumentString = string.Format("-tasks {0} ", SelectedTask.Alias);

      /* The wakeup task needs no protocol or file arguments. */
      if (SelectedTask.Id == TasksEnum.TEST_WAKEUP)
      {
        return argumentString;
      }

      if (SelectedProtocol == null)
      {
				System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
				{
					AddListboxResult("ERROR: SelectedProtocol is null");
				});
        MessageBox.Show("Protocol not selected", "Exiting", MessageBoxButton.OK, MessageBoxImage.Warning);
        return string.Empty;
      }

      if (SelectedProtocol.Name == null)
      {
				System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
				{
					AddListboxResult("ERROR: SelectedProtocol.Name is null");
				});
        MessageBox.Show("Protocol not selected", "Exiting", MessageBoxButton.OK, MessageBoxImage.Warning);
        return string.Empty;
      }

      argumentString += string.Format("-protocol {0} ", SelectedProtocol.Alias);

      // The 8727 input file is only passed when one is selected.
      if (!string.IsNullOrEmpty(this.FilePath8727))
      {
        argumentString += string.Format("-files.input8727file {0} ", CheckIfQuotesNeeded(this.FilePath8727));
      }
      if (this.OutputSpirent)
      {
        argumentString += "-files.outputspirent true ";
      }
      if (this.OutputKeyFDU)
      {
        argumentString += "-files.outputkeyfdu true ";
      }
      if (this.OutputKeyWithTag)
      {
        argumentString += "-files.outputkeywithtag true ";
      }
      // Always request the XML intermediate ~keys.xml, which is imported into the database.
      argumentString += "-files.outputtier3xml \"~keys.xml\" ";
      // No-tag records. Optional, off by default.
      if (this.OutputNoTag)
      {
        argumentString += "-files.outputkeynotag true ";
      }
      if (!string.IsNullOrEmpty(this.FileOutput))
      {
        argumentString += string.Format("-files.outputpath {0} ", CheckIfQuotesNeeded(this.FileOutput));
      }

      /* The wakeup flag is only emitted when Wakeup is checked. */
      if (this.Wakeup)
      {
        argumentString += "-comms.wakeup 1 ";
      }
      if (!string.IsNullOrEmpty(this.SecondaryAddress))
      {
        argumentString += string.Format("-comms.secondaryaddress {0} ", this.SecondaryAddress);
      }

      // Debug: Check BaudRate
      System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
      {
        AddListboxResult($"DEBUG: Checking BaudRate - SelectedBaudRate null: {this.SelectedBaudRate == null}, BaudRate null: {this.BaudRate == null}, BaudRate.Count: {this.BaudRate?.Count ?? 0}");
      });

      // If SelectedBaudRate is null but BaudRate has values, set SelectedBaudRate to first item
      if (this.SelectedBaudRate == null && this.BaudRate != null && this.BaudRate.Count > 0)
      {
        // This call has a side effect: an unset baud rate becomes the first (default) entry, and
        // the selection stays set afterwards.
        this.SelectedBaudRate = this.BaudRate.First();
        System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
        {
          AddListboxResult($"DEBUG: Fixed null SelectedBaudRate to: {this.SelectedBaudRate?.Num}");
        });
      }

      // Only add a non-default baud rate to the command line; the first entry in the list is the
      // default and the flag is left out in that case.
      if (this.SelectedBaudRate != null && this.BaudRate != null && this.BaudRate.Count > 0)
      {
        if (this.SelectedBaudRate != this.BaudRate[0] &&
            !string.IsNullOrEmpty(this.SelectedBaudRate.Num))
        {
          argumentString += string.Format("-comms.baudrate {0} ", this.SelectedBaudRate.Num);
        }
      }

      if (!string.IsNullOrEmpty(this.Timer1))
      {
        argumentString += string.Format("-comms.t1timer {0} ", this.Timer1);
      }
      if (!string.IsNullOrEmpty(this.Timer2))
      {
        argumentString += string.Format("-comms.t2timer {0} ", this.Timer2);
      }
      if (!string.IsNullOrEmpty(this.ConnectionRetries))
      {
        argumentString += string.Format("-comms.connectionretries {0} ", this.ConnectionRetries);
      }
      /* Continuous-receive session timeout for the receive task. 0 or empty disables it. */
      int rxSessionTimeoutSeconds;
      if (SelectedTask.Id == TasksEnum.TEST_RECEIVE
          && int.TryParse(this.ReceiveSessionTimeoutSeconds, out rxSessionTimeoutSeconds)
          && rxSessionTimeoutSeconds > 0)
      {
        /* The setting is in seconds; ekms2 wants milliseconds. */
        argumentString += string.Format("-comms.rxsessiontimeout {0} ",
            rxSessionTimeoutSeconds * 1000);
      }

      /* Pass the named stop event so Done can end the receive session cleanly. */
      if (SelectedTask.Id == TasksEnum.TEST_RECEIVE
        && !string.IsNullOrEmpty(_rxStopEventName))
      {
        // This is added only while a stop event name is set. CleanupRxStopEvent clears the name
        // after each run.
        argumentString += string.Format("-comms.stopevent {0} ", _rxStopEventName);
      }

      if (!string.IsNullOrEmpty(this.StationId))
      {
        argumentString += string.Format("-comms.strstationid {0} ", this.StationId);
      }

			return argumentString;
		}

    #endregion

  #region XML Methods

  /// <summary>
  /// Method to import XML Files to database
  /// </summary>
  private void XMLtoDatabase()
		{
			AddListboxResult("DEBUG: XMLtoDatabase method started");
        // This is the same file name passed with -files.outputtier3xml.
        string selectedXMLOut = Path.Combine(CreateTempDirectory(), @"~keys.xml");
 
        AddListboxResult($"DEBUG: Looking for XML files - FilePath8727: '{this.FilePath8727}', selectedXMLOut: '{selectedXMLOut}'");
			// The check is case-sensitive and matches ".xml" anywhere in the path, so keys.XML is
			// not imported. The input file is imported before the session output.
			if (!string.IsNullOrEmpty(this.FilePath8727) && this.FilePath8727.Contains(".xml"))
			{
				AddListboxResult($"DEBUG: Checking if FilePath8727 exists: {File.Exists(this.FilePath8727)}");
				if (File.Exists(this.FilePath8727))
				{
					AddListboxResult("DEBUG: Inserting FilePath8727 into database: " + this.FilePath8727);
					SerializeService.InsertXmlIntoDatabase(this.FilePath8727);
					AddListboxResult("DEBUG: FilePath8727 insertion completed");
				}
				else
				{
					AddListboxResult("DEBUG: FilePath8727 file does not exist");
				}
			}
			else
			{
				AddListboxResult("DEBUG: FilePath8727 is not an XML file or is null/empty");
			}
			AddListboxResult($"DEBUG: Checking if selectedXMLOut exists: {File.Exists(selectedXMLOut)}");
			if (File.Exists(selectedXMLOut))
			{
				AddListboxResult("DEBUG: Inserting selectedXMLOut into database: " + selectedXMLOut);
				// Debug: Check file size and content
				try
				{
					var fileInfo = new FileInfo(selectedXMLOut);
					AddListboxResult($"DEBUG: XML file size: {fileInfo.Length} bytes");

					if (fileInfo.Length > 0)
					{
						var content = File.ReadAllText(selectedXMLOut);
						AddListboxResult("DEBUG: XML file first 200 chars: " + content.Substring(0, Math.Min(200, content.Length)));

						/* Only attempt an import if ~keys.xml actually holds key data; an empty or
						   stale file is skipped. */
						bool containsKeyData = content.Contains("Tier3Payload")
						    || content.Contains("CUASMessage")
						    || content.Contains("CUAS-Messages");
						if (!containsKeyData)
						{
							AddListboxResult("INFO: No key data was received this session; skipping database import of the empty/stale ~keys.xml.");
							AddListboxResult("DEBUG: XMLtoDatabase method completed");
							return;
						}
					}
					else
					{
						AddListboxResult("DEBUG: XML file is empty!");
						AddListboxResult("INFO: No key data was received this session; skipping database import of the empty ~keys.xml.");
						AddListboxResult("DEBUG: XMLtoDatabase method completed");
						return;
					}
				}
				catch (Exception ex)
				{
					AddListboxResult("DEBUG: Error reading XML file: " + ex.Message);
				}

				// A read failure above is only logged, and the import still runs on the file.
				SerializeService.InsertXmlIntoDatabase(selectedXMLOut);
				AddListboxResult("DEBUG: selectedXMLOut insertion completed");
			}
			else
			{
				AddListboxResult("DEBUG: selectedXMLOut file does not exist");
			}
			AddListboxResult("DEBUG: XMLtoDatabase method completed");
    }

  /// <summary>
  /// Reads the SGMP monthly records received this session from the session XML and writes them
  /// into ShortTitle\Edition folders under the output path, as IDENT.DAT + SGMPnnnnn.DAT.
  /// Other records are skipped by content.
  /// </summary>
  private void ExportSgmpSegmentsTo723Folders(string sessionXmlPath)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(this.FileOutput))
        {
          AddListboxResult("ICD-GPS-723: no output path selected - skipped.");
          return;
        }
        if (!File.Exists(sessionXmlPath))
        {
          AddListboxResult("ICD-GPS-723: no keys were received this session - nothing to write.");
          return;
        }

        XDocument xmlDoc = XDocument.Load(sessionXmlPath);
        int written = 0;
        int edFolders = 0;

        foreach (var shortTitle in xmlDoc.Descendants("ShortTitle"))
        {
          string stValue = ((string?)shortTitle.Attribute("NationalShortTitle"))?.Trim() ?? "";
          // Short titles without a name are skipped without a message.
          if (stValue.Length == 0) continue;

          foreach (var ed in shortTitle.Elements("Edition"))
          {
            string edValue = ((string?)ed.Attribute("Edition"))?.Trim() ?? "";
            // Editions without a value are skipped without a message.
            if (edValue.Length == 0) continue;

            // A missing Classification defaults to 1, and unknown numbers fall back to
            // UNCLASSIFIED. A non-integer value throws FormatException, and the outer catch then
            // ends the export for every remaining edition.
            int classification = (int?)ed.Attribute("Classification") ?? 1;
            string classificationName = classification switch
            {
              1 => "UNCLASSIFIED",
              2 => "CONFIDENTIAL",
              3 => "SECRET",
              4 => "TOP_SECRET",
              _ => "UNCLASSIFIED"
            };

            var segments = new List<ReceivedKeyProcessorApp.Domain.Models.Segment>();
            foreach (var segmentElement in ed.Elements("Segment"))
            {
              // A non-integer Number attribute throws here too and ends the whole export. A
              // missing Number becomes 0.
              var segment = new ReceivedKeyProcessorApp.Domain.Models.Segment
              {
                Number = (int?)segmentElement.Attribute("Number") ?? 0,
                EncryptedKey = (string?)segmentElement.Attribute("EncryptedKey") ?? ""
              };

              // Keep only SGMP monthly records.
              if (IsSgmpRecord(segment.EncryptedKey))
              {
                segments.Add(segment);
              }
            }

            if (segments.Count == 0)
            {
              AddListboxResult(
                  $"ICD-GPS-723: {stValue} {edValue} - the received key(s) hold no SGMP monthly records; not written.");
              continue;
            }

            // Output folder: <output root>\<short title>\<edition>
            string outputDir = Path.Combine(this.FileOutput!, stValue, edValue);
            // Path.Combine drops the output root when the short title or edition is rooted, and
            // ".." segments climb out of it. Such editions are skipped here. A pair that resolves
            // to the root itself, such as "." and ".", is also rejected, because the check needs a
            // folder strictly below the root.
            if (!IsInsideFolder(this.FileOutput!, outputDir))
            {
              AddListboxResult(
                  $"ICD-GPS-723: {stValue} {edValue} - short title/edition does not name a folder under the output path; not written.");
              continue;
            }

            string err = ReceivedKeyProcessorApp.Services.SgmpImportService.ExportSegmentsToFolder(
                outputDir, stValue, edValue, classificationName, segments);

            // An empty error string is treated as success.
            if (err.Length == 0)
            {
              written += segments.Count;
              edFolders++;
              AddListboxResult(
                  $"ICD-GPS-723: {stValue} {edValue} - {segments.Count} monthly record(s) written to {outputDir} (IDENT.DAT + SGMPnnnnn.DAT).");
            }
            else
            {
              AddListboxResult($"ICD-GPS-723: {stValue} {edValue} - ERROR: {err}");
            }
          }
        }

        // Only editions that exported without error count. A run where every edition failed also
        // ends with this message.
        if (edFolders == 0)
        {
          AddListboxResult("ICD-GPS-723: no SGMP (GPS M-Code) key folders were written.");
        }
      }
      catch (Exception ex)
      {
        AddListboxResult("ICD-GPS-723 output failed: " + ex.Message);
      }
    }

  /// <summary>
  /// True when <paramref name="candidate"/> resolves to a folder below <paramref name="baseFolder"/>.
  /// </summary>
  private static bool IsInsideFolder(string baseFolder, string candidate)
  {
    string root = Path.GetFullPath(baseFolder);
    // The trailing separator stops a sibling such as C:\Out2 from passing as inside C:\Out. The
    // comparison ignores case.
    if (!Path.EndsInDirectorySeparator(root)) root += Path.DirectorySeparatorChar;
    string full = Path.GetFullPath(candidate);
    return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// True when <paramref name="encryptedKey"/> is an SGMP monthly record
  /// (458 bytes, "SGMP nnnnn Mm " head).
  /// </summary>
  private static bool IsSgmpRecord(string encryptedKey)
  {
    if (string.IsNullOrEmpty(encryptedKey)) return false;
    try
    {
      // Invalid base64 throws FormatException, which counts as not an SGMP record.
      byte[] decoded = Convert.FromBase64String(encryptedKey);
      // Only a decoded length of exactly 458 counts, so the 14-byte read below always has enough
      // bytes.
      if (decoded.Length != 458) return false;
      string head = System.Text.Encoding.ASCII.GetString(decoded, 0, 14);
      // The head is 14 ASCII bytes: "SGMP " (5) + five digits (5) + a space (1) + "M" and one
      // digit (2) + a space (1), for example "SGMP 00123 M4 ". Non-ASCII bytes decode as '?' and
      // fail the match.
      return Regex.IsMatch(head, @"^SGMP \d{5} M[0-9] $");
    }
    catch (FormatException) { return false; }
  }

  private void ClearTempXML()
		{
    string tempFileName = System.IO.Path.Combine(CreateTempDirectory(), @"~keys.xml");
    // CreateTempDirectory creates the folder when it is missing. File.Delete does nothing for an
    // absent file, so a missing ~keys.xml is not an error.
    if (Directory.Exists(CreateTempDirectory()))
      File.Delete(tempFileName);
  }
  #endregion

  #region Helpers

  private static string CheckIfQuotesNeeded(string value)
		{
			string modifiedValue = value;	// Copy

			// Only a space triggers quoting. Tabs or quote characters in the value pass through
			// unchanged. Example: C:\My Keys becomes "C:\My Keys", while C:\Keys stays as it is.
			var containsSpace = modifiedValue.Contains(" ");

			if (containsSpace)
			{
				modifiedValue = string.Format("\"{0}\"", value);
			}

			return modifiedValue;
		}

	/// <summary>
	/// Temporary EKMS2 output folder under %APPDATA%; created when missing.
	/// </summary>
	private string CreateTempDirectory()
		{
			string tempFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ReceiveKeyProcessingUtility");
			if (!Directory.Exists(tempFolder))
			{
        ReceivedKeyProcessorApp.Models.Zeroize zeroize = new ReceivedKeyProcessorApp.Models.Zeroize();
        zeroize.ZeroizeDoneEvent += Zeroize_DoneEvent;
        zeroize.ZeroizeErrorEvent += Zeroize_ErrorEvent;
        // This runs every time the folder is missing, before it is created. Each call wires a
        // fresh Zeroize instance to the shared done and error handlers.
        zeroize.ZeroizeFile(tempFolder);
        System.IO.Directory.CreateDirectory(tempFolder);
			}
			return tempFolder;
		}

		private void CheckXMLOut(string sourceFilePath, string destDirectory)
		{
			if (System.IO.File.Exists(sourceFilePath))
			{
				if (!Directory.Exists(destDirectory))
				{
					CreateTempDirectory();
				}
				var filename = Path.GetFileName(sourceFilePath);
				var dest = Path.Combine(destDirectory, filename);
				// An existing file of the same name in the destination is overwritten.
				File.Copy(sourceFilePath, dest, true);
				if (this.OutputTier3XML == false)
				{
					// delete the source file unless Tier 3 XML output is wanted
					File.Delete(sourceFilePath);
				}
			}
			else
				return;
		}
		
  static Process GetProcessToSendReceiveKey(string exePath, string arguments)
  {
    // UseShellExecute must be false for the three redirects. The process is only created here, not
    // started.
    Process objProcess = new Process
    {
      StartInfo =
      {
        FileName = exePath,
        Arguments = arguments,
        WindowStyle = ProcessWindowStyle.Hidden,
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardError = true,
        RedirectStandardInput = true,
        RedirectStandardOutput = true
      }
    };
  return (objProcess);
  }

		private void Ekms_ErrorDataReceived(object sender, DataReceivedEventArgs e)
		{
			// DataReceived fires with null Data when the stream closes. Null and empty lines are
			// dropped.
			if (e.Data != null && !string.IsNullOrEmpty(e.Data))
			{
				log.DebugFormat("Error Received: {0}", e.Data);
				try
				{
					// Output handlers run on a thread-pool thread, so the list update goes through
					// the dispatcher.
					System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
					{
						// Stream stderr to the same listbox/log as stdout so progress isn't
						// silently swallowed.
						AddListboxResult(e.Data);
					});
				}
				catch (Exception ex)
				{
					log.Debug(ex);
				}
			}
		}

		private void Ekms_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (e.Data != null && !string.IsNullOrEmpty(e.Data))
			{
				log.DebugFormat("Data Received: {0}", e.Data);
				try
				{
					System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
					{
						AddListboxResult(e.Data);
					}, null);
				}
				catch (Exception ex)
				{
					log.Debug(ex);
				}
			}
		}

  /// <summary>
  /// Tells a still-running ekms2 receive session to finalize and exit cleanly by signalling
  /// the stop event, WITHOUT killing the process the way Cancel does. Without a running
  /// process, asks the running COM port activity to finish instead.
  /// </summary>
  [RelayCommand]
  private void Done()
    {
      // Without a running process or stop event, Done falls back to the COM port activity. It does
      // nothing when that activity is idle or cannot take Done.
      if (this.processEkms == null || this._rxStopEvent == null)
        {
          var commsActivityService = _commsActivityService;
          if (commsActivityService != null
            && commsActivityService.IsActive
            && commsActivityService.CanSignalDone)
          {
            AddListboxResult("INFO: Done requested - finalizing received keys...");
            _commsActivityService.TrySignalDone();
          }

          return;
        }

      AddListboxResult("INFO: Done requested - finalizing received keys...");
      // Setting the event only signals. The process keeps running until it exits, and PutTaskDelay
      // then does the cleanup.
      try { _rxStopEvent.Set(); }
      catch (ObjectDisposedException) { /* race: process just exited; nothing to do */ }
    }

  private void CleanupRxStopEvent()
    /* Dispose + clear refs. Idempotent. Called from the exit paths so handles don't leak
       across runs and a new run starts from a clean slate. */
    {
      try { _rxStopEvent?.Dispose(); }
      catch (Exception) { /* nothing actionable */ }
      _rxStopEvent = null;
      _rxStopEventName = "";
    }

  private void OnCommsActivityCompleted()
    {
      try
      {
        _hardwareLockService.ReleaseLock(HardwareLockIdentifier);
        // The stop event and Run state belong to the UI side, so they are reset on the dispatcher
        // after the lock is released.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
        {
          CleanupRxStopEvent();
          CanRunExecute = true;
        });
      }
      catch (Exception ex)
      {
        log.Debug(ex);
      }
    }

		/// <summary>
		/// Cancel button handler — emergency hard kill. Kills the ekms2 child process, or cancels the
		/// running COM port activity, and releases the hardware lock. Distinct from Done, which finalizes cleanly.
		/// </summary>
    [RelayCommand]
    private async Task CancelAsync()
		{
			try
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
				{   
					AddListboxResult("DEBUG: Worker_DoWork started");
				});
            if (processEkms != null)
            {
              ClearMainForm();
              // From here on, an exception goes to the catch below, which still releases the
              // hardware lock.
              if (!processEkms.HasExited)
              {
                processEkms.Kill();
              }
              processEkms.Dispose();
              processEkms =null;
              CleanupRxStopEvent();
              CanRunExecute = true;
              _hardwareLockService.ReleaseLock(HardwareLockIdentifier);
              AddListboxResult("INFO: Hardware lock released by Receive Keys (MainPage)");
              MessageBox.Show("Canceled", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
              // processEkms is already null, so this wait ends after one 2-second delay.
              await PutTaskDelay();
              return;
			}

          var commsActivityService = _commsActivityService;
          if (commsActivityService != null && commsActivityService.IsActive)
          {
            _commsActivityService.TryCancel();
            _hardwareLockService.ReleaseLock(HardwareLockIdentifier);
            AddListboxResult("INFO: Cancel requested - killed the running COM port activity");
            MessageBox.Show("Canceled", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
          }
        }
			catch (Exception ex)
			{
				log.Debug(ex);
				// The lock is released even when cancelling fails part way.
				_hardwareLockService.ReleaseLock(HardwareLockIdentifier);
			}
		}

  private void ClearMainForm()
		{
			ClearListboxResults();
		}

		private void ClearInputOutput()
		{
			// "Select file" is placeholder text, not a path. Clearing it keeps it from being
			// passed as -files.input8727file.
			if (this.FilePath8727.Contains(DefaultFilePath8727))
			{
				this.FilePath8727 = string.Empty;
			}
		}


		#region Zeroize
  /// <summary>
  /// Zeroizes the files that you select.
  /// Zeroize stores the last used directory.
  /// </summary>
  [RelayCommand]
  private void Zeroize()
		{
			CanExecute = false;
			// KeyDown does not trigger Requery which is needed for CanExecute to work and hance the disable enable state of controls.
			System.Windows.Input.CommandManager.InvalidateRequerySuggested();

			UIServices.SetBusyState();
			var openFileDialog = new OpenFileDialog { Multiselect = true };
			openFileDialog.InitialDirectory = this.ZeroizeDirectory;
			var answer = openFileDialog.ShowDialog();
			if (answer == true)
			{
				var firstFile = new FileInfo(openFileDialog.FileName);
				// FileName is the first selected file. All selections come from one folder, which
				// is stored for the next dialog. A cancelled dialog leaves ZeroizeDirectory
				// unchanged.
				ZeroizeDirectory = firstFile.DirectoryName ?? "";
        ReceivedKeyProcessorApp.Models.Zeroize zeroize = new ReceivedKeyProcessorApp.Models.Zeroize();

        zeroize.ZeroizeDoneEvent += Zeroize_DoneEvent;
        zeroize.ZeroizeErrorEvent += Zeroize_ErrorEvent;
				foreach (var filename in openFileDialog.FileNames)
				{
					zeroize.ZeroizeFile(filename);
				}
			}
			// This is reached whether or not any files were chosen.
			CanExecute = true;
		}
		#endregion

    #region Copy/Save output (shared footer — same buttons on both task pages)

    /// <summary>
    /// Put the output log on the clipboard.
    /// </summary>
    [RelayCommand]
    private void CopySelectedOutput()
    {
      if (ListboxResults.Count > 0)
      {
        System.Windows.Clipboard.SetText(string.Join(Environment.NewLine, ListboxResults));
      }
    }

    /// <summary>Put the ENTIRE output log on the clipboard.</summary>
    [RelayCommand]
    private void CopyAllOutput()
    {
      if (ListboxResults.Count > 0)
      {
        System.Windows.Clipboard.SetText(string.Join(Environment.NewLine, ListboxResults));
      }
    }

    /// <summary>
    /// Save the CURRENT output log to a file so the operator keeps a record of the run.
    /// Offers a timestamped default file name.
    /// </summary>
    [RelayCommand]
    private void SaveOutput()
    {
      if (ListboxResults.Count == 0)
      {
        return;
      }

      var dialog = new Microsoft.Win32.SaveFileDialog
      {
        Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
        Title = "Save Output",
        FileName = $"EKMS_Output_{DateTime.Now:yyyyMMdd_HHmmss}.txt"
      };

      if (dialog.ShowDialog() != true)
      {
        return;
      }

      try
      {
        /* One line per listbox entry. */
        string outputText = string.Join(Environment.NewLine, ListboxResults);
        File.WriteAllText(dialog.FileName, outputText);
        System.Windows.MessageBox.Show("Output saved successfully!", "Success",
            MessageBoxButton.OK, MessageBoxImage.Information);
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show($"Error saving file: {ex.Message}", "Error",
            MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    #endregion

    private void Zeroize_ErrorEvent(ZeroizeErrorEventArgs e)
		{
      MessageBox.Show(e.ZeroizeError.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }

		private void Zeroize_DoneEvent(ZeroizeDoneEventArgs e)
		{
			ZeroizeDone(e.File);
		}

		private void ZeroizeDone(string filename)
		{
			string message = string.Format("File:{0} is zeroized!", filename);
			AddListboxResult(message);
		}
		#endregion

	}
}
