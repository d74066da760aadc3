using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReceivedKeyProcessorApp.Views;

namespace ReceivedKeyProcessorApp.ViewModels;

/// <summary>
/// ViewModel for the AboutWindow, handling application information display
/// </summary>
public partial class AboutViewModel : ObservableObject
{
	[ObservableProperty]
	private string appTitle = string.Empty;

	[ObservableProperty]
	private string version = string.Empty;

	[ObservableProperty]
	private string copyright = string.Empty;

	[ObservableProperty]
	private string additionalInfo = string.Empty;

	[ObservableProperty]
	private string buildDateTime = string.Empty;

	[ObservableProperty]
	private string applicationName = string.Empty;

	public AboutViewModel()
	{
		LoadApplicationInfo();
	}

	private void LoadApplicationInfo()
	{
		// The same assembly object feeds every getter, so all the attribute-based values describe
		// one binary.
		var assembly = Assembly.GetExecutingAssembly();

		AppTitle = GetApplicationTitle(assembly);
		Version = GetFormattedVersion(assembly);
		BuildDateTime = GetBuildDateTime(assembly);
		Copyright = GetCopyrightInfo(assembly);
		ApplicationName = "Received Key Processor Application";
		AdditionalInfo = "EKMS2 - Key Processing Utility";
	}

	private string GetApplicationTitle(Assembly assembly)
	{
		var titleAttribute = assembly.GetCustomAttributes()
			.OfType<AssemblyTitleAttribute>()
			.FirstOrDefault();

		return titleAttribute?.Title ?? "EKMS2 - Key Processing Utility";
	}

	private string GetFormattedVersion(Assembly assembly)
	{
		var version = assembly.GetName().Version;
		if (version == null) return "Unknown";

		var commitCount = GetGitCommitCount();
		return $"{version.Major}.{version.Minor}.{version.Build}.{commitCount}";
	}

	private int GetGitCommitCount()
	{
		try
		{
			// Git runs in the application's base directory, so it only counts commits when that
			// directory lies inside a repository.
			var processInfo = new ProcessStartInfo
			{
				FileName = "git",
				Arguments = "rev-list --count HEAD",
				UseShellExecute = false,
				RedirectStandardOutput = true,
				CreateNoWindow = true,
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
			};

			using var process = new Process { StartInfo = processInfo };
			process.Start();
			// The redirected output is read to the end before waiting, so a full pipe cannot leave
			// git blocked while this thread waits for it to exit.
			var output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();

			// Standard error is not redirected, so a git failure usually leaves the output empty;
			// TryParse then fails and control drops to the revision fallback.
			if (int.TryParse(output.Trim(), out var commitCount))
			{
				return commitCount;
			}
		}
		catch (Exception)
		{
			// Fallback if git is not available
		}

		// Fallback: use version revision number or 0
		var version = Assembly.GetExecutingAssembly().GetName().Version;
		return version?.Revision ?? 0;
	}

	private string GetBuildDateTime(Assembly assembly)
	{
		// Try to get build date from assembly metadata
		var metadataAttribute = assembly.GetCustomAttributes()
			.OfType<AssemblyMetadataAttribute>()
			.FirstOrDefault(a => a.Key == "BuildDateTime");

		// An attribute that is present but empty counts as missing, so the code tries the file
		// time next.
		if (metadataAttribute != null && !string.IsNullOrEmpty(metadataAttribute.Value))
		{
			return metadataAttribute.Value;
		}

		// Fallback: try to get from file creation time
		try
		{
			// Location is an empty string for assemblies not loaded from a file, and File.Exists
			// returns false for it, which skips to the clock fallback.
			var location = assembly.Location;
			if (File.Exists(location))
			{
				var creationTime = File.GetCreationTimeUtc(location);
				return creationTime.ToString("MMMM dd, yyyy HH:mm:ss UTC");
			}
		}
		catch
		{
			// Ignore file access errors
		}

		// Final fallback
		return DateTime.UtcNow.ToString("MMMM dd, yyyy HH:mm:ss UTC");
	}

	private string GetCopyrightInfo(Assembly assembly)
	{
		var copyrightAttribute = assembly.GetCustomAttributes()
			.OfType<AssemblyCopyrightAttribute>()
			.FirstOrDefault();

		if (copyrightAttribute != null && !string.IsNullOrEmpty(copyrightAttribute.Copyright))
		{
			return copyrightAttribute.Copyright;
		}

		// Uses the local year at the moment the window opens, not the build year.
		var year = DateTime.Now.Year;
		return $"© {year} - EvbeVo Corporation";
	}

	[RelayCommand]
	private void ShowThirdParty()
	{
		// If no AboutWindow is open, the owner is null and the dialog opens without an owner.
		var aboutWin = System.Windows.Application.Current.Windows.OfType<AboutWindow>().FirstOrDefault();
		var thirdPartyWindow = new ThirdPartyComponentsWindow
		{
			Owner = aboutWin
		};

		// Blocks this command until the third-party dialog is closed.
		thirdPartyWindow.ShowDialog();
	}

	[RelayCommand]
	private void Close()
	{
		// Closes only the first AboutWindow found; if none is open, nothing happens.
		var window = System.Windows.Application.Current.Windows.OfType<AboutWindow>().FirstOrDefault();
		window?.Close();
	}
}
