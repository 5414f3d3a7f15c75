/*
 * Holds the application's model parts and persists them together as one XML configuration file,
 * remembering the last file path in the current user's registry. The constructor takes every part,
 * fills the special-button repository, then reopens the remembered file. Save and Load hand one
 * shared Configuration element to each part in turn, and both write the path back to the registry
 * afterwards. Changing ConfigurationFileName pushes the file's folder to the plugin manager.
 */
using Catel.Data;
using Microsoft.Win32;
using System;
using System.IO;
using System.Xml;

namespace BraleLin.Models
{
    internal class MainModel : ModelBase, IDisposable
    {
        private readonly static string s_configuration = "Configuration";
        private readonly SpecialButtonsRepository _specBtnsRepo;
        private readonly PluginModelRepository _pluginModelRepo;
        private readonly TabModelRepository _tabModelRepo;
        private readonly PluginTabAssociator _associator;
        private readonly OptionsModel _optionsModel;
        private readonly GridModel _gridModel;
        private readonly PreviewModel _previewModel;
        private readonly TitlePluginManager _pluginManager;
        public static readonly string s_appRegPath = @"Software\PrivaDor-NSK\BraleLin\";

        public SpecialButtonsRepository SpecBtnsRepo => _specBtnsRepo;

        public PluginModelRepository PluginModelRepo => _pluginModelRepo;

        public TabModelRepository TabModelRepo => _tabModelRepo;

        public PluginTabAssociator Associator => _associator;

        public OptionsModel OptionsModel => _optionsModel;


        public GridModel GridModel => _gridModel;

        public PreviewModel PreviewModel => _previewModel;

        public TitlePluginManager PluginManager => _pluginManager;

        /// <summary>
        /// Registered with a change callback, so a change of the path runs
        /// OnConfigurationFileNameChanged.
        /// </summary>
        public static readonly PropertyData ConfigurationFileNameProperty =
            RegisterProperty(nameof(ConfigurationFileName), typeof(string), null, 
            (sender, e) => (sender as MainModel)?.OnConfigurationFileNameChanged() );
        public string ConfigurationFileName
        {
            get { return GetValue<string>(ConfigurationFileNameProperty); }
            private set { SetValue(ConfigurationFileNameProperty, value); }
        }

        /// <summary>
        /// Gives the plugin manager the folder of the configuration file, e.g. C:\proj\cfg.xml
        /// yields C:\proj. An empty path, as set by Clear, makes no call, so the manager keeps its
        /// previous folder.
        /// </summary>
        private void OnConfigurationFileNameChanged()
        {
            if (!string.IsNullOrEmpty(ConfigurationFileName))
            {
                _pluginManager.SetProjectPath(Path.GetDirectoryName(ConfigurationFileName));
            }
        }

        public MainModel(OptionsModel optionsModel, GridModel gridModel,
            TitlePluginManager pluginManager, PluginModelRepository pluginModelRepo,
            TabModelRepository tabModelRepo, PluginTabAssociator associator, PreviewModel previewModel,
            SpecialButtonsRepository specBtnRepo)
        {
            Catel.Argument.IsNotNull(nameof(optionsModel), optionsModel);
            Catel.Argument.IsNotNull(nameof(gridModel), gridModel);
            Catel.Argument.IsNotNull(nameof(pluginManager), pluginManager);
            Catel.Argument.IsNotNull(nameof(pluginModelRepo), pluginModelRepo);
            Catel.Argument.IsNotNull(nameof(tabModelRepo), tabModelRepo);
            Catel.Argument.IsNotNull(nameof(associator), associator);
            Catel.Argument.IsNotNull(nameof(previewModel), previewModel);
            Catel.Argument.IsNotNull(nameof(specBtnRepo), specBtnRepo);

            _previewModel = previewModel;
            _gridModel = gridModel;
            _optionsModel = optionsModel;
            _pluginManager = pluginManager;
            _pluginModelRepo = pluginModelRepo;
            _tabModelRepo = tabModelRepo;
            _associator = associator;
            _specBtnsRepo = specBtnRepo;

            // Special buttons are filled before the remembered configuration is loaded, so they
            // already exist when the registry path is opened below.
            SpecialButtonsHelper.FillSpecBtnsRepository(_specBtnsRepo);
            LoadConfigurationFileNameFromRegistry();
        }

        public void Save(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // The path is set before anything is written, so the plugin manager's project folder
            // changes even if writing then fails.
            ConfigurationFileName = fileName;
            // Each part appends its own data under one Configuration element, which becomes the
            // document root only after all parts are done.
            var doc = new XmlDocument();
            XmlElement element = doc.CreateElement(s_configuration);
            _gridModel.Save(element);
            _previewModel.Save(element);
            _pluginModelRepo.Save(element);
            _tabModelRepo.Save(element);
            _associator.Save(element);
            _optionsModel.Save(element);
            _specBtnsRepo.Save(element);
            doc.AppendChild(element);
            doc.Save(fileName);
            SaveConfigurationFileNameToRegistry();
        }
        public void Load(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // Set before the file is read, so the project folder reaches the plugin manager before
            // the parts load; if reading throws, the path stays set.
            ConfigurationFileName = fileName;
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            // Finds the root element by name; if the file's root has another name this yields null
            // and each part receives null.
            var element = doc.SelectSingleNode(s_configuration) as XmlElement;
            // Options are loaded first here, while Save writes them after the associator.
            _optionsModel.Load(element);
            _gridModel.Load(element);
            _previewModel.Load(element);
            _pluginModelRepo.Load(element);
            _tabModelRepo.Load(element);
            _associator.Load(element);
            _specBtnsRepo.Load(element);

            SaveConfigurationFileNameToRegistry();
        }
        /// <summary>
        /// Empties only the plugin and tab repositories and the path; grid, preview, options and
        /// special buttons keep their state.
        /// </summary>
        public void Clear()
        {
            _pluginModelRepo.Clear();
            _tabModelRepo.Clear();
            ConfigurationFileName = string.Empty;
        }

        /// <summary>
        /// Runs from the constructor. A missing key or value gives null or an empty string, which
        /// Load ignores; any failure while reading the remembered file, such as a missing file or
        /// bad XML, is caught and the model is cleared instead.
        /// </summary>
        private void LoadConfigurationFileNameFromRegistry()
        {
            try
            {
                // Both keys are opened in the 32-bit registry view under the current user, as in
                // the save below, so both use the same location whether the process is 32- or
                // 64-bit.
                using (RegistryKey bKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (RegistryKey hKey = bKey?.OpenSubKey(s_appRegPath))
                {
                    this.Load(hKey?.GetValue(nameof(ConfigurationFileName), string.Empty)?.ToString());
                }
            }
            catch
            {
                Clear();
            }
        }

        /// <summary>
        /// Creates the key if needed and stores the current path; any registry error is ignored so
        /// saving or loading the configuration still completes.
        /// </summary>
        private void SaveConfigurationFileNameToRegistry()
        {
            try
            {
                using (RegistryKey bKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (RegistryKey hKey = bKey?.CreateSubKey(s_appRegPath))
                {
                    hKey?.SetValue(nameof(ConfigurationFileName), ConfigurationFileName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the plugin model repository, which disposes each of its models, is released here.
        /// </summary>
        public void Dispose()
        {
            _pluginModelRepo.Dispose();
        }
    }
}
