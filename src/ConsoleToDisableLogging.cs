/*
 * Hooks Unity's log callback: warnings are forwarded to the logger, while errors, asserts and
 * exceptions are appended to error.txt in persistent data, which gets a device and version header
 * when it starts empty. A file that contains "Exception" is sent as a crash report, and a file
 * left over at focus time is sent as an error report. After the reply the file is deleted on
 * success, and the process is killed either way. sendingReport keeps sends to one at a time.
 */
using UnityEngine;
using System.IO;
using System.Diagnostics;
using DG.Tweening;

public class ConsoleToDisableLogging : MonoBehaviour
{
	private string path;

	private bool sendingReport = false;

	void OnEnable()
	{
		path = Application.persistentDataPath + "/error.txt";
		Application.logMessageReceived += new Application.LogCallback(Log);
	}
	
	void OnDisable()
	{
		// Removing a freshly built delegate works because delegate equality compares target and
		// method.
		Application.logMessageReceived -= new Application.LogCallback(Log);
	}
	
	public void Log(string logString, string stackTrace, LogType type)
	{
		if(type == LogType.Warning )
		{
			DisableLogging.Logger.LogWarning(string.Format("{0}\n{1}", logString, stackTrace));
		}
		else if(type == LogType.Exception || type == LogType.Assert || type == LogType.Error )
		{
			string currLog = string.Empty;
			// Earlier entries are read back before the file is recreated, so the file keeps
			// growing across errors.
			if(File.Exists(path))
			{
				currLog = File.ReadAllText(path);
				File.Delete(path);
			}
			StreamWriter writer = File.CreateText(path);
			if(!string.IsNullOrEmpty(currLog))
			{
				writer.WriteLine(currLog);
			}
			else
			{
				writer.WriteLine(string.Format("Device: {0}, CPU: {1}, Cores: {2}, RAM: {3}, VRAM: {4}, OS: {5}", SystemInfo.deviceModel, SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, SystemInfo.operatingSystem));
				writer.WriteLine(string.Format("Version: {0}", Game.ClientVersionString));
				writer.WriteLine(string.Format("Build: {0}", Game.BuildNumber));
				writer.WriteLine(string.Format("Unity: {0}", Application.unityVersion));
			}

			writer.WriteLine(string.Format("Scene: {0}", Application.loadedLevelName));
			writer.WriteLine(logString);
			writer.WriteLine(stackTrace);
			writer.Close();

			DisableLogging.Logger.LogError(string.Format("{0}\n{1}", logString, stackTrace));
			if(File.ReadAllText(path).Contains("Exception") && !sendingReport)
			{
				sendingReport = true;
				// The final true lets the 0.1 s delay run even when the time scale is zero.
				DOVirtual.DelayedCall(0.1f,()=>{
					NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.SendSupportEmail("Crash Report",File.ReadAllText(path),null,OnSentCrashReport);
				},true);
			}
		}
	}

	void OnSentCrashReport(NORBERIO.Network.LGServerCommunication.LGResponse serverResponse)
	{
		DisableLogging.Logger.LogWarning(string.Format("Game::OnSentCrashReport {0}", serverResponse.Text));
		if(serverResponse.Success)
		{
			if(File.Exists(path))
			{
				File.Delete(path);
			}
		}
		sendingReport = false;
		Process.GetCurrentProcess().Kill();
	}

	void OnApplicationFocus(bool focused)
	{
		if(File.Exists(path) && !sendingReport)
		{
			sendingReport = true;
			NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.SendSupportEmail("Error Report",File.ReadAllText(path),null,OnSentCrashReport);
		}
	}
}
