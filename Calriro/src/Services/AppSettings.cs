/*
 * Keeps the app settings and usage counts as JSON strings under one per-user registry key. A
 * separate DWORD stores the config version. LoadConfig runs a one-time migration that clears
 * LockReadBack and saves when the stored version is below 1. Registry access errors and bad JSON
 * are swallowed, so a failed load gives default objects and a failed save writes nothing.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;

namespace Calriro.Services;

public sealed class AppConfig
{
	public int ThemeIndex { get; set; }

	public bool LockReadBack { get; set; }

	public bool OpenLastWork { get; set; } = true;

	public bool ShowLibrary { get; set; } = true;

	public bool HelpDone { get; set; }

	public bool UpdateNotify { get; set; }

	public bool AutoUpdate { get; set; } = true;
}
public sealed class UsageCounter
{
	/// <summary>
	/// Values are stored under this spelling, so changing the attribute would stop earlier saved
	/// counts from being read.
	/// </summary>
	[JsonPropertyName("TrasferSuccess")]
	public int TransferSuccess { get; set; }

	public int OpenSoftware { get; set; }
}
public static class AppSettings
{
	private const string SoftwareKeyPath = "Software\\Calriro\\Calriro_V8";

	private const string ConfigsKey = "Configs";

	private const string CounterKey = "Counter";

	private const string ConfigVersionKey = "ConfigVersion";

	private const int CurrentConfigVersion = 1;

	private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
	{
		PropertyNameCaseInsensitive = true,
		IncludeFields = true
	};

	/// <summary>
	/// isNew is true when nothing could be read: a missing key, an empty value, invalid JSON, or
	/// the JSON text null. The migration still runs on the default object.
	/// </summary>
	public static AppConfig LoadConfig(out bool isNew)
	{
		AppConfig? appConfig = ReadJson<AppConfig>(ConfigsKey);
		isNew = appConfig == null;
		appConfig ??= new AppConfig();
		Migrate(appConfig);
		return appConfig;
	}

	/// <summary>
	/// A missing version reads as 0, so the migration also runs on first start. The version is
	/// written only after the save. If that write fails, the migration runs again on the next load.
	/// </summary>
	private static void Migrate(AppConfig config)
	{
		if (ReadConfigVersion() >= CurrentConfigVersion)
		{
			return;
		}
		config.LockReadBack = false;
		SaveConfig(config);
		WriteConfigVersion(CurrentConfigVersion);
	}

	private static int ReadConfigVersion()
	{
		try
		{
			using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(SoftwareKeyPath);
			// Any value that is not a DWORD, such as a string, counts as version 0.
			if (registryKey?.GetValue(ConfigVersionKey) is not int version)
			{
				return 0;
			}
			return version;
		}
		catch (Exception ex) when (ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException)
		{
			return 0;
		}
	}

	private static void WriteConfigVersion(int version)
	{
		try
		{
			using RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(SoftwareKeyPath);
			registryKey.SetValue(ConfigVersionKey, version, RegistryValueKind.DWord);
		}
		catch (Exception ex) when (ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException)
		{
		}
	}

	public static void SaveConfig(AppConfig config)
	{
		WriteJson(ConfigsKey, config);
	}

	public static UsageCounter LoadCounter()
	{
		return ReadJson<UsageCounter>(CounterKey) ?? new UsageCounter();
	}

	public static void SaveCounter(UsageCounter counter)
	{
		WriteJson(CounterKey, counter);
	}

	/// <summary>
	/// Returns null when the key or value is missing, the value is not a non-empty string, or one
	/// of the listed exceptions occurs.
	/// </summary>
	private static T? ReadJson<T>(string key) where T : class
	{
		try
		{
			using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(SoftwareKeyPath);
			if (registryKey?.GetValue(key) is string json && json.Length > 0)
			{
				return JsonSerializer.Deserialize<T>(json, JsonOptions);
			}
		}
		catch (Exception ex) when (ex is JsonException || ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException)
		{
		}
		return null;
	}

	private static void WriteJson<T>(string key, T value)
	{
		try
		{
			using RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(SoftwareKeyPath);
			// CreateSubKey opens the key or creates it, so the first save also creates the key
			// path.
			registryKey.SetValue(key, JsonSerializer.Serialize(value, JsonOptions), RegistryValueKind.String);
		}
		catch (Exception ex) when (ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException)
		{
		}
	}
}
public static class AppVersion
{
	/// <summary>
	/// Uses the informational version first, then the assembly version, then "0.0".
	/// </summary>
	public static string Display { get; } = ((Attribute.GetCustomAttribute(typeof(AppVersion).Assembly, typeof(System.Reflection.AssemblyInformationalVersionAttribute)) as System.Reflection.AssemblyInformationalVersionAttribute)?.InformationalVersion) ?? typeof(AppVersion).Assembly.GetName().Version?.ToString() ?? "0.0";

	public static Version Value { get; } = Parse(Display);

	public static bool IsNewerThanCurrent(string? remoteVersion)
	{
		return Core(Parse(remoteVersion)) > Core(Value);
	}

	private static Version Core(Version v)
	{
		return new Version(v.Major, v.Minor, (v.Build < 0) ? 0 : v.Build);
	}

	/// <summary>
	/// Turns a '+' into a dot and cuts the text at the first character that is not a digit or a
	/// dot. "1.4.2+abc" becomes "1.4.2." and is then trimmed to "1.4.2". "1.4.2+5" becomes 1.4.2.5.
	/// "v1.2" and other unparsable text give 0.0. A single number like "7" becomes 7.0.
	/// </summary>
	public static Version Parse(string? text)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return new Version(0, 0);
		}
		string digits = text.Trim().Replace('+', '.');
		digits = new string(digits.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.');
		if (digits.Length == 0)
		{
			return new Version(0, 0);
		}
		if (!digits.Contains('.'))
		{
			digits += ".0";
		}
		if (Version.TryParse(digits, out Version result))
		{
			return result;
		}
		return new Version(0, 0);
	}
}
