// Stand-in for the framework's System.ServiceProcess, which Mono leaves unimplemented off Windows; loaded
// from MONO_PATH in place of Mono's own. Only what NorraVel calls. A service is a folder named after it in
// the folder named by SCM_DATABASE; its state is the name of a ServiceControllerStatus in the file `status`
// there, and no such file means Stopped.
namespace System.ServiceProcess {
	using System;
	using System.ComponentModel;
	using System.IO;

	public enum ServiceControllerStatus {
		Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused
	}

	public class ServiceController : Component {
		private String folder;
		private ServiceControllerStatus? status;

		public ServiceController(String name) {
			ServiceName = name;
			folder = Path.Combine(Environment.GetEnvironmentVariable("SCM_DATABASE") ?? "", name);
		}

		public String ServiceName { get; private set; }

		// Read once and kept until Refresh or Close, as the framework does.
		public ServiceControllerStatus Status {
			get {
				if (status == null) {
					if (!Directory.Exists(folder)) throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
					String file = Path.Combine(folder, "status");
					status = File.Exists(file) ? (ServiceControllerStatus) Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(file).Trim()) : ServiceControllerStatus.Stopped;
				}
				return status.Value;
			}
		}

		// The Service Control Manager starts only a stopped service.
		public void Start() {
			if (Status != ServiceControllerStatus.Stopped) throw new InvalidOperationException("Cannot start service " + ServiceName + " on computer '.'.");
			Record(ServiceControllerStatus.Running);
		}

		public void Stop() {
			Record(ServiceControllerStatus.Stopped);
		}

		public void Refresh() {
			status = null;
		}

		public void Close() {
			status = null;
		}

		private void Record(ServiceControllerStatus state) {
			File.WriteAllText(Path.Combine(folder, "status"), state.ToString());
		}
	}

}
