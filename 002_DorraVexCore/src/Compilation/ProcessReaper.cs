namespace DorraVex.Core.Compilation
{
	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Threading;
	using Microsoft.Win32.SafeHandles;

	/// <summary>
	/// Ties a child process's lifetime to this host. On Windows it uses a job object with
	/// kill-on-close, and elsewhere a ProcessExit handler that sends SIGTERM.
	/// </summary>
	internal class ProcessReaper : IDisposable
	{
		private readonly Process _process;
		private SafeWaitHandle _job;
		private Mutex _shutdownMutex;

		public ProcessReaper(Process process)
		{
			_process = process;

			//Job objects are a windows only thing, so let's
			//Only do this stuff on Linux/OSX
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				//Use a mutex to wait for the process to exit. We can only call waitpid once
				//so interlocked access to that resource is needed
				_shutdownMutex = new Mutex();

				//We need to register our exit handler to kill the process if we crash,
				//and vice versa
				AppDomain.CurrentDomain.ProcessExit += HandleProcessExit;
			}
		}

		private static class PosixNativeMethods
		{
			internal const int SIGTERM = 15;

			[DllImport("libc", SetLastError = true)]
			internal static extern int kill(int pid, int sig);
		}

		private static class WindowsNativeMethods
		{
			/// <summary>
			/// These structs are marshalled field by field into native memory, so field order and
			/// types must stay as they are.
			/// </summary>
			internal struct JobObjectBasicLimitInformation
			{
				public long PerProcessUserTimeLimit;
				public long PerJobUserTimeLimit;
				public JobObjectLimitFlags LimitFlags;
				public UIntPtr MinimumWorkingSetSize;
				public UIntPtr MaximumWorkingSetSize;
				public UInt32 ActiveProcessLimit;
				public UIntPtr Affinity;
				public UInt32 PriorityClass;
				public UInt32 SchedulingClass;
			}

			internal struct IoCounters
			{
				public UInt64 ReadOperationCount;
				public UInt64 WriteOperationCount;
				public UInt64 OtherOperationCount;
				public UInt64 ReadTransferCount;
				public UInt64 WriteTransferCount;
				public UInt64 OtherTransferCount;
			}

			internal struct JobObjectExtendedLimitInformation
			{
				public JobObjectBasicLimitInformation BasicLimitInformation;
				public IoCounters IoInfo;
				public UIntPtr ProcessMemoryLimit;
				public UIntPtr JobMemoryLimit;
				public UIntPtr PeakProcessMemoryUsed;
				public UIntPtr PeakJobMemoryUsed;
			}

			[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern SafeWaitHandle CreateJobObjectW(IntPtr lpJobAttributes, string lpName);

			[DllImport("kernel32.dll", SetLastError = true)]
			internal static extern bool SetInformationJobObject(IntPtr hJob, JobObjectInfoClass jobObjectInformationClass, IntPtr lpJobObjectInformation, UInt32 cbJobObjectInformationLength);

			[DllImport("kernel32.dll", SetLastError = true)]
			internal static extern bool AssignProcessToJobObject(IntPtr hJob, IntPtr hProcess);
		}

		/// <summary>
		/// Runs only on non-Windows hosts. Id throws InvalidOperationException when the process was
		/// never started, and then there is nothing to stop.
		/// </summary>
		private void HandleProcessExit(object sender, EventArgs args)
		{
			int pid;

			try
			{
				pid = _process.Id;
			} catch (InvalidOperationException)
			{
				return;
			}

			// Shared with Dispose so only one of the two waits on the process.
			_shutdownMutex.WaitOne();

			//If the process has not exited yet we need to terminate it because dotnet is no longer here
			if (!_process.WaitForExit(0))
			{
				// If the signal cannot be sent, the host exit code is left unchanged.
				if (PosixNativeMethods.kill(pid, PosixNativeMethods.SIGTERM) != 0)
				{
					return;
				}
			}

			_process.WaitForExit();

			//We leverage .net's internal process housekeeping to fill in the details. By calling WaitForExit()
			//above we allow .net to retrieve the true exit code of the process.
			Environment.ExitCode = _process.ExitCode;
		}

		/// <summary>
		/// After Dispose the child is no longer killed together with the host.
		/// </summary>
		public void Dispose()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				//The job handle is no longer needed
				if (_job != null)
				{
					//Reset the KILL_ON_JOB_CLOSE flag otherwise closing the handle will kill the process
					//We set this flag to false because we are disposing of our resources normally
					//therefore we should allow the process to exit normally
					SetKillOnJobClose(_job.DangerousGetHandle(), false);
					_job.Dispose();
					_job = null;
				}
			} else
			{
				//Remove our exit handler because we're disposed normally
				AppDomain.CurrentDomain.ProcessExit -= HandleProcessExit;

				if (_shutdownMutex != null)
				{
					//Since we removed the exit handler wait for the other to process to release
					_shutdownMutex.WaitOne();

					//Release our mutex if it's not null and set it to null as well
					_shutdownMutex.ReleaseMutex();
					_shutdownMutex.Dispose();
					_shutdownMutex = null;
				}
			}
		}

		public void NotifyProcessStarted()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// Requires Windows 6.2 or later. On older versions _job stays null and Dispose
				// skips the job branch.
				if (Environment.OSVersion.Version.Major > 6 ||
					 Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2)
				{
					_job = AssignProcessToJobObject(_process.Handle);
				}
			}
		}

		private static SafeWaitHandle AssignProcessToJobObject(IntPtr process)
		{
			//Create the job handle
			//we never inherit the handle
			SafeWaitHandle job = WindowsNativeMethods.CreateJobObjectW(IntPtr.Zero, null);

			// Every failure path returns null. The process keeps running, just without the
			// kill-on-close guard.
			if (job == null || job.IsInvalid)
			{
				return null;
			}

			//Set the KILL_ON_JOB_CLOSE flag, found by looking through the definition of the
			//JobObjectLimitFlags enum, found here
			//https://referencesource.microsoft.com/#System.ServiceProcess/fx/src/services/system/nativemethods.cs,2ca46ad39bc52648
			//to the job handle
			//This will cause Windows to close our Process object for us if we crash
			if (!SetKillOnJobClose(job.DangerousGetHandle(), true))
			{
				job.Dispose();
				return null;
			}

			//Assign the dotnet process to the job
			if (!WindowsNativeMethods.AssignProcessToJobObject(job.DangerousGetHandle(), process))
			{
				job.Dispose();
				return null;
			}

			return job;
		}

		private static bool SetKillOnJobClose(IntPtr job, bool value)
		{
			// All other limit fields stay zero, so this call only sets or clears the kill-on-close
			// flag.
			WindowsNativeMethods.JobObjectExtendedLimitInformation limitInformation =
				 new WindowsNativeMethods.JobObjectExtendedLimitInformation { BasicLimitInformation = new WindowsNativeMethods.JobObjectBasicLimitInformation { LimitFlags = value ? JobObjectLimitFlags.JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE : 0 } };

			//The structure must be in non-managed memory for the call so we have to convert it
			int length = Marshal.SizeOf(typeof(WindowsNativeMethods.JobObjectExtendedLimitInformation));
			IntPtr limitInformationPtr = Marshal.AllocHGlobal(length);

			try
			{
				//Copy the structure into that memory space
				Marshal.StructureToPtr(limitInformation, limitInformationPtr, false);

				//Set the information
				if (!WindowsNativeMethods.SetInformationJobObject(job, JobObjectInfoClass.JobObjectExtendedLimitInformation, limitInformationPtr, (UInt32)length))
				{
					return false;
				}
				return true;
			} finally
			{
				//And now we need to free our structure
				Marshal.FreeHGlobal(limitInformationPtr);
			}
		}
	}
}
