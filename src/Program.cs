namespace NorraVel {
	using System;
	using System.Runtime.InteropServices;
	using System.Diagnostics;
	using System.ServiceProcess;
	using System.Security.Principal;
	using System.Threading;
	using Microsoft.Win32;

	class Constants {
		public const String DSC_PROVIDER_ID = "TorritixSupportCenter";
		public const String DSC_SERVICE_NAME = "sprtsvc_dellsupportcenter";
		public const String OOBE_CONSENT_KEY = "SOFTWARE\\TORRITIX\\SupportSoftware";
		public const String WINDOWS_RUN_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
		public const UInt32 SERVICE_FILE_SYSTEM_DRIVER = 0x00000002;
		public const UInt32 SERVICE_KERNEL_DRIVER      = 0x00000001;
		public const UInt32 SERVICE_WIN32_OWN_PROCESS  = 0x00000010;
		public const UInt32 SERVICE_WIN32_SHARE_PROCESS= 0x00000020;
		public const UInt32 SERVICE_INTERACTIVE_PROCESS= 0x00000100;
		public const UInt32 SERVICE_AUTO_START   = 0x00000002;
		public const UInt32 SERVICE_BOOT_START   = 0x00000000;
		public const UInt32 SERVICE_DEMAND_START = 0x00000003;
		public const UInt32 SERVICE_DISABLED     = 0x00000004;
		public const UInt32 SERVICE_ERROR_CRITICAL = 0x00000003;
		public const UInt32 SERVICE_ERROR_IGNORE = 0x00000000;
		public const UInt32 SERVICE_ERROR_NORMAL = 0x00000001;
		public const UInt32 SERVICE_ERROR_SEVERE = 0x00000002;
		public const UInt32 SC_MANAGER_ALL_ACCESS = 0xf003f;
		public const UInt32 SERVICE_ALL_ACCESS = 0xf01ff;



		private Constants() {}    // hide

	}


	class Program {

		static void Main(string[] args) {

			ServiceController DSCService = null;
			bool stop_it = false;
			bool start_it = false;
			bool fix_runkey = false;
			bool set_provider_id = false;
			bool set_update_consent = false;
			String ProviderID = Constants.DSC_PROVIDER_ID;
			String ServiceName = "sprtsvc_" + ProviderID;
			String updateConsent = "";

			for (int a = 0; a < args.Length;a++) {
				if(args[a].ToLower().Equals("/p")) set_provider_id = true;
				else if (args[a].ToLower().Equals("/updateconsent")) set_update_consent = true;
				else if(args[a].ToLower().Equals("/stopservice")) stop_it = true;
				else if(args[a].ToLower().Equals("/startservice")) start_it = true;
				else if(args[a].ToLower().Equals("/runkey")) fix_runkey = true;
				else if(set_provider_id) {
					ProviderID = args[a];
					set_provider_id = false;
				}else if (set_update_consent) {
					updateConsent = args[a];
					set_update_consent = false;
				}
			}
			
			ServiceName = "sprtsvc_" + ProviderID;




			// must be run as administrator

			 
			if (! new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)) {
                Console.WriteLine("Must be Administrator");
                Environment.Exit(1);
            }

			EventLog.WriteEntry("NorraVel","Administrator verified", EventLogEntryType.Information);


			EventLog.WriteEntry("NorraVel", "Provider ID: "+ProviderID, EventLogEntryType.Information);

			String userKeyPath = "Software\\SupportSoft\\ProviderList\\" + ProviderID + "\\users\\_default";

			RegistryKey defaultUserKey = Registry.LocalMachine.CreateSubKey(userKeyPath);


			// Concatenating with "" turns a missing value (null) into "", so upload consent is
			// only derived the first time; any existing DisableUpload, even 0, is left alone.
			String disableUpload = "" + defaultUserKey.GetValue("DisableUpload");
			if (disableUpload == "") {
				String OOBE_USAGE = "";
                try {
					// Any failure (key absent, value absent or not a string) leaves OOBE_USAGE as
					// "", which falls through to DisableUpload = 1.
					OOBE_USAGE = ((String) Registry.LocalMachine.OpenSubKey(Constants.OOBE_CONSENT_KEY).GetValue("UsageData")).ToLower();
                
                } catch { }

				// Only the text "true", compared lowercased, enables upload; anything else
				// disables it.
				if (OOBE_USAGE == "true") defaultUserKey.SetValue("DisableUpload", 0);
                else defaultUserKey.SetValue("DisableUpload", 1);


				// The System user always gets uploads disabled, but only on the same first run
				// that sets _default.
				userKeyPath = "Software\\SupportSoft\\ProviderList\\" + ProviderID + "\\users\\System";

				RegistryKey systemUserKey = Registry.LocalMachine.CreateSubKey(userKeyPath);
				systemUserKey.SetValue("DisableUpload", 1);
				systemUserKey.Close();

			}
			EventLog.WriteEntry("NorraVel", "Consent #2 Handled", EventLogEntryType.Information);

			
			// A missing value gives null here, so the IndexOf calls below throw and the catch
			// skips the update step.
			String updateState = (String)defaultUserKey.GetValue(ProviderID);

			try {
				// A value passed after /updateconsent wins over the stored "Updates" consent. It
				// is compared as given, so "TRUE" matches neither branch.
				if(updateConsent=="") updateConsent = ((String)Registry.LocalMachine.OpenSubKey(Constants.OOBE_CONSENT_KEY).GetValue("Updates")).ToLower();

				// Swaps the first-found markers in both directions, e.g. "x noman y" becomes "x
				// global y" when consent is "true"; a value already holding the target marker is
				// left unchanged.
				if(updateConsent == "true" && updateState.IndexOf("noman") > -1 ) {
					defaultUserKey.SetValue(ProviderID, updateState.Replace("noman","global"));
				}else if(updateConsent == "false" && updateState.IndexOf("global") > -1) {
					defaultUserKey.SetValue(ProviderID, updateState.Replace("global","noman"));
				}


			}catch {}
			defaultUserKey.Close();

			EventLog.WriteEntry("NorraVel", "Consent #1 Handled", EventLogEntryType.Information);


			// Failures are only printed; the tool continues and ChangeServiceConfig then runs with
			// a null handle and reports the error.
			IntPtr SCM_handle = NativeMethods.OpenSCManager(null, null, Constants.SC_MANAGER_ALL_ACCESS);
			if (SCM_handle == IntPtr.Zero) Console.WriteLine("OpenSCManager failed");
			IntPtr hService = NativeMethods.OpenService(SCM_handle, ServiceName, Constants.SERVICE_ALL_ACCESS);
			if (hService == IntPtr.Zero) Console.WriteLine("OpenService failed");
			// Sets the service to start automatically as its own interactive process, ignoring
			// start errors; null and zero arguments keep the other settings.
			if (!NativeMethods.ChangeServiceConfig(hService, Constants.SERVICE_WIN32_OWN_PROCESS | Constants.SERVICE_INTERACTIVE_PROCESS, Constants.SERVICE_AUTO_START, Constants.SERVICE_ERROR_IGNORE, null, null, IntPtr.Zero, null, null, null, null)) {
				int error = Marshal.GetLastWin32Error();
				Console.WriteLine("ChangeServiceConfig error: {0}", error);
			} 
			NativeMethods.CloseServiceHandle(hService);
			NativeMethods.CloseServiceHandle(SCM_handle);


			bool stopped = false;
			int i = 0;
			if (stop_it) {
				EventLog.WriteEntry("NorraVel", "Stopping Service", EventLogEntryType.Information);
				try {
					DSCService = new ServiceController(ServiceName);
					_ = DSCService.Status;    // throws here, not below, for a service that is not installed
				} catch {
					Console.WriteLine("Constructor failure for ServiceController");
					DSCService = null;
				}
				// Only a running service is stopped; the wait polls every 3 s up to 20 times, so
				// about 60 s at most.
				if (DSCService != null && DSCService.Status == ServiceControllerStatus.Running) {
					try {
						DSCService.Stop();
						while (i < 20 && !stopped) {
							i++;
							Console.WriteLine("Waiting for service to report stopped...");
							try {
								Thread.Sleep(3000);
								// Status is cached by ServiceController, so Refresh after each
								// check is what lets the next pass see the new state.
								if (DSCService.Status == ServiceControllerStatus.Stopped) {
									Console.WriteLine("{0} is stopped", DSCService.ServiceName);
									stopped = true;
								}
								DSCService.Refresh();
							} catch (System.ComponentModel.Win32Exception e) {
								Console.WriteLine("Error getting sc Status: {0}", e.Message);
							}


						}
						DSCService.Close();
						DSCService.Dispose();

					} catch (Exception e) {
						Console.WriteLine("Exception starting service: {0}", e.Message);
					}





					if (!stopped) Console.WriteLine("Service Process not stopped - timeout expired");
				}
			}

			bool started = false;
			i = 0;
			if (start_it) {
				EventLog.WriteEntry("NorraVel", "Starting Service: "+ServiceName, EventLogEntryType.Information);
				try {
					DSCService = new ServiceController(ServiceName);
					_ = DSCService.Status;    // throws here, not below, for a service that is not installed
				} catch {
					Console.WriteLine("Constructor failure for ServiceController");
					DSCService = null;
				}
				// Any non-running state, including a pending one, triggers Start, which throws if
				// the service cannot start from that state; the catch below reports it.
				if (DSCService != null && DSCService.Status != ServiceControllerStatus.Running) {
					try {
						DSCService.Start();
						while (i < 20 && !started) {
							i++;
							Console.WriteLine("Waiting for service to report running...");
							try {
								Thread.Sleep(3000);
								if (DSCService.Status == ServiceControllerStatus.Running) {
									Console.WriteLine("{0} is running", DSCService.ServiceName);
									started = true;
								}
								DSCService.Refresh();
							} catch (System.ComponentModel.Win32Exception e) {
								Console.WriteLine("Error getting sc Status: {0}", e.Message);
							}


						}
						DSCService.Close();
						DSCService.Dispose();

					} catch (Exception e) {
						Console.WriteLine("Exception starting service: {0}", e.Message);
					}





					if (!started) Console.WriteLine("Service Process not detected - timeout expired");
				}
			}

			if (fix_runkey) {
				try {
					// ProgramRoot is expected to end with a backslash, since "bin\\sprtcmd.exe" is
					// appended directly.
					String installRoot = (String) Registry.LocalMachine.OpenSubKey("SOFTWARE\\SupportSoft\\ProviderList\\" + ProviderID + "\\InstallPaths",false).GetValue("ProgramRoot");
					installRoot += "bin\\sprtcmd.exe";

					RegistryKey runKey = Registry.LocalMachine.OpenSubKey(Constants.WINDOWS_RUN_KEY, true);
					// The Run entry is named by ProviderID, so rerunning overwrites it rather than
					// adding a duplicate.
					runKey.SetValue(ProviderID, "\"" + installRoot + "\" /P " + ProviderID);
					runKey.Close();
					EventLog.WriteEntry("NorraVel", "Set run key: " + ProviderID + " : " + installRoot);
				} catch(Exception e) {
					EventLog.WriteEntry("NorraVel", "Error writing run key: " + e.Message);
				}
			}
			
		}
		
	}

}
