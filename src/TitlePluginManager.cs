/*
 * Finds plug-in classes in the DLLs of the current directory and creates fresh instances of them
 * by name. CreatePluginsList loads each assembly, keeps classes that carry the title plug-in or
 * view plug-in attribute and implement the matching interface, and records them in two lists.
 * CreatePlugin and CreateViewPlugin look a name up in those lists, create a new object, and pass
 * it the project path set by SetProjectPath and, if it accepts one, the logger. Failures are
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Interfaces;

namespace BraleLin
{
    public class TitlePluginManager
    {
        /// <summary>
        /// Used in the file search pattern, which matches every .dll in the folder, not only
        /// plug-ins.
        /// </summary>
        private static readonly string s_pluginFileExtension = "dll";
        public IReadOnlyList<PluginInfo> Plugins => _plugins;
        ObservableCollection<PluginInfo> _plugins = new ObservableCollection<PluginInfo>();

        public IReadOnlyList<PluginInfo> ViewPlugins => _viewPlugins;
        ObservableCollection<PluginInfo> _viewPlugins = new ObservableCollection<PluginInfo>();

        TitlePluginsInterfaces.ILogger _logger;
        string _projectPath;

        /// <summary>
        /// The logger is optional; scanning happens right away, so plug-ins are listed as soon as
        /// the manager exists.
        /// </summary>
        public TitlePluginManager(ILogger logger = null)
        {
            _logger = logger;
            CreatePluginsList();
        }
        //====================================================================================================
        public void SetProjectPath(string path)
        {
            _projectPath = path;
        }
        //====================================================================================================
        public void CreatePluginsList()
        {
            // Environment.CurrentDirectory is the process working directory, which need not be the
            // executable's folder; subfolders are not searched.
            var fileEntries = Directory.GetFiles(Environment.CurrentDirectory , $"*.{s_pluginFileExtension}", SearchOption.TopDirectoryOnly);
            _plugins.Clear();
            _viewPlugins.Clear();
            for (int i=0; i < fileEntries.Length; ++i)
            {
                var fileName = Path.GetFileNameWithoutExtension(fileEntries[i]);
                try
                {
                    // Any load or type-inspection failure, such as a ReflectionTypeLoadException
                    // from GetTypes, skips the whole file and is logged.
                    Assembly pluginAssembly = Assembly.LoadFrom(fileEntries[i]);
                    if (pluginAssembly != null)
                    {
                        foreach (Type pluginType in pluginAssembly.GetTypes())
                        {
                            // there could be many plug ins in in a file.. or not.
                            if (pluginType.IsClass && pluginType.CustomAttributes.FirstOrDefault(a => a.AttributeType == typeof(IsTitlePluginAttribute)) != null && typeof(ITitlePluginExt).IsAssignableFrom(pluginType))
                            {
                                // An instance is built here only to fill PluginInfo; the Create
                                // methods make new ones later.
                                ITitlePluginExt newPlugin = Activator.CreateInstance(pluginType) as ITitlePluginExt;
                                if(newPlugin == null)
                                {
                                    // This is break, not continue: a type that fails the cast ends
                                    // the scan of the rest of its assembly.
                                    break;
                                }
                                _plugins.Add(new PluginInfo(newPlugin));
                                // A class that qualifies as both kinds is listed only as a title
                                // plug-in.
                                continue;
                            }
                            if (pluginType.IsClass && pluginType.CustomAttributes.FirstOrDefault(a => a.AttributeType == typeof(IsTitleViewPluginAttribute)) != null && typeof(ITitleViewPlugin).IsAssignableFrom(pluginType))
                            {
                                ITitleViewPlugin newPlugin = Activator.CreateInstance(pluginType) as ITitleViewPlugin;
                                if (newPlugin == null)
                                {
                                    break;
                                }
                                _viewPlugins.Add(new PluginInfo(newPlugin));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogText($"Unable to load plug-in '{fileName}'. {ex.Message}");
                }
            }
        }

        //====================================================================================================
        public void CreatePlugin(string pluginName, out ITitlePluginExt titlePlugin)
        {
            titlePlugin = null;
            try
            {
                // Names are matched exactly and the first hit wins. An unknown name leaves plugin
                // null, so the next line throws and the catch logs it, leaving titlePlugin null.
                var plugin = _plugins.FirstOrDefault(p => p.Name == pluginName);
                titlePlugin = (ITitlePluginExt)Activator.CreateInstance(plugin.PluginType);
                titlePlugin.SetCurrentProjectPath(_projectPath);
                (titlePlugin as ITitlePluginWithLogger)?.SetLogger(_logger);
            }
            catch(Exception ex)
            {
                _logger?.LogText($"Unable to create plug-in '{pluginName}'. {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors CreatePlugin but searches the view plug-in list.
        /// </summary>
        public void CreateViewPlugin(string pluginName, out ITitleViewPlugin titlePlugin)
        {
            titlePlugin = null;
            try
            {
                var plugin = _viewPlugins.FirstOrDefault(p => p.Name == pluginName);
                titlePlugin = (ITitleViewPlugin)Activator.CreateInstance(plugin.PluginType);
                titlePlugin.SetCurrentProjectPath(_projectPath);
                (titlePlugin as ITitlePluginWithLogger)?.SetLogger(_logger);
            }
            catch (Exception ex)
            {
                _logger?.LogText($"Unable to create view plug-in '{pluginName}'. {ex.Message}");
            }
        }
    }
}
