using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ViewerHostKeyPopup
{
	internal class DarkModeMethods
	{
		private static DarkModeMethods instance = null;

		private static readonly object _lockObject = new object();

		private Thread ThemeChangeEventThread;

		private DarkModeMethods()
		{
			if (ThemeChangeEventThread != null && ThemeChangeEventThread.IsAlive)
			{
				ThemeChangeEventThread.Abort();
			}
			ThemeChangeEventThread = new Thread(WaitForThemeChangeEvent);
			ThemeChangeEventThread.IsBackground = true;
			ThemeChangeEventThread.SetApartmentState(ApartmentState.STA);
			ThemeChangeEventThread.Start();
		}

		public static DarkModeMethods GetInstance
		{
			get
			{
				if (instance == null)
				{
					lock (_lockObject)
					{
						if (instance == null)
						{
							instance = new DarkModeMethods();
						}
					}
				}
				return instance;
			}
		}

		public void DarkAndLightMode()
		{
			try
			{
				IniFile iniFile = new IniFile("RPCSettings.ini");
				string theme = iniFile.Read("CurrentTheme", "General Settings");
				if (string.IsNullOrEmpty(theme))
				{
					theme = (IsWindowsInDarkMode() ? "Dark" : "Light");
				}
				SwitchTheme(theme);
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("DarkModeMethod : E @ DarkAndLightMode : " + ex.ToString());
			}
		}

		public bool IsWindowsInDarkMode()
		{
			try
			{
				Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize");
				if (registryKey != null)
				{
					object value = registryKey.GetValue("AppsUseLightTheme");
					bool result;
					if (value is int)
					{
						int appsUseLightTheme = (int)value;
						result = (appsUseLightTheme == 0);
					}
					else
					{
						result = false;
					}
					return result;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("DarkModeMethod : E @ IsWindowsInDarkMode : " + ex.ToString());
			}
			return false;
		}

		public void SwitchTheme(string theme)
		{
			try
			{
				string themeToRemove = ((theme == "Dark") ? "LightTheme.xaml" : "DarkTheme.xaml");
				string themeToAdd = ((theme == "Dark") ? "Styles/DarkTheme.xaml" : "Styles/LightTheme.xaml");
				System.Collections.ObjectModel.Collection<System.Windows.ResourceDictionary> mergedDictionaries = System.Windows.Application.Current.Resources.MergedDictionaries;
				System.Windows.ResourceDictionary resourceDictionary = mergedDictionaries.FirstOrDefault((System.Windows.ResourceDictionary d) => d.Source != null && d.Source.OriginalString.Contains(themeToRemove));
				if (resourceDictionary != null)
				{
					mergedDictionaries.Remove(resourceDictionary);
					Log.WriteLogFile("Theme Switched to : " + theme);
					System.Windows.ResourceDictionary item = new System.Windows.ResourceDictionary
					{
						Source = new Uri(themeToAdd, UriKind.Relative)
					};
					mergedDictionaries.Add(item);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLogFile("DarkModeMethod : Theme -> { " + theme + " }: E @ SwitchTheme : " + ex.ToString());
			}
		}

		private void WaitForThemeChangeEvent()
		{
			int retryCount = 0;
			while (true)
			{
				try
				{
					EventWaitHandle eventWaitHandle = new EventWaitHandle(initialState: false, EventResetMode.ManualReset, PredefinedEvents.CHANGE_THEME);
					while (true)
					{
						try
						{
							Log.WriteLogFile("WaitForThemeChangeEvent : Waiting");
							eventWaitHandle.WaitOne();
							Log.WriteLogFile("WaitForThemeChangeEvent : Received");
							eventWaitHandle.Reset();
							System.Windows.Application.Current.Dispatcher.Invoke(new Action(DarkAndLightMode));
						}
						catch (ThreadAbortException)
						{
							eventWaitHandle.Close();
							break;
						}
						catch (Exception ex)
						{
							Log.WriteLogFile("Exception at WaitForThemeChangeEvent : " + ex.Message);
						}
					}
					break;
				}
				catch (ThreadAbortException)
				{
					break;
				}
				catch (Exception ex2)
				{
					Thread.Sleep(1000);
					retryCount++;
					Log.WriteLogFile("Exception while WaitForThemeChangeEvent event (" + retryCount + ") at WaitForThemeChangeEvent: " + ex2.Message);
					if (retryCount < 5)
					{
						continue;
					}
					break;
				}
			}
		}
	}
}
