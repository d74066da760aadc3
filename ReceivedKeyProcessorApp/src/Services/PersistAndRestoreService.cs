/*
 * Saves and reloads the WPF Application.Current.Properties dictionary to a per-user file under
 * LocalApplicationData, through IFileService. The constructor settles the folder and file name
 * from AppConfig, and PersistData and RestoreData both rebuild the same path from them.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.Json;
using System.Windows;
using ReceivedKeyProcessorApp.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Models;
using Microsoft.Extensions.Options;

namespace ReceivedKeyProcessorApp.Services;

public class PersistAndRestoreService : IPersistAndRestoreService
{
    private readonly IFileService _fileService;
    private readonly AppConfig _appConfig;

    private readonly string _localAppData =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    public PersistAndRestoreService(IFileService fileService, IOptions<AppConfig> appConfig)
    {
        _fileService = fileService;
        // When ConfigurationsFolder is missing, defaults are written into appConfig.Value itself
        // rather than a copy, so they hold for every later read of that options object.
        if (appConfig.Value.ConfigurationsFolder != null)
        {
            _appConfig = appConfig.Value;
        }
        else
        {
            appConfig.Value.ConfigurationsFolder = @"ReceivedKeyProcessorApp\Configurations";
            appConfig.Value.AppPropertiesFileName = "AppProperties.json";
            appConfig.Value.PrivacyStatement = "https://YourPrivacyUrlGoesHere/";
            _appConfig = appConfig.Value;
        }

    }

    public void PersistData()
    {
        if (System.Windows.Application.Current.Properties != null)
        {
            // With the defaults this resolves to the LocalApplicationData folder plus
            // ReceivedKeyProcessorApp\Configurations.
            var folderPath = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
            var fileName = _appConfig.AppPropertiesFileName;

            // System.Windows.Application.Current.Properties holds the values restored at startup, so this writes
            // them back to the per-user file under LocalApplicationData.
            _fileService.Save(folderPath, fileName, System.Windows.Application.Current.Properties);
        }
    }

    public void RestoreData()
    {
        var folderPath = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
        var fileName = _appConfig.AppPropertiesFileName;
        // A null result adds nothing, leaving Properties as it was.
        var properties = _fileService.Read<IDictionary>(folderPath, fileName);

        if (properties != null)
        {
            foreach (DictionaryEntry property in properties)
            {
                // IDictionary.Add throws on a key already present, so this should run once, before
                // anything else sets these keys in Properties.
                System.Windows.Application.Current.Properties.Add(property.Key, property.Value);
            }
        }
    }
}
