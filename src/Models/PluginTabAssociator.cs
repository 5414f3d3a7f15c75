/*
 * Maintains, for each plugin Id, a list of per-tab entries (PluginTabModel) recording which tabs
 * the plugin is attached to, and saves and loads that map as XML. Handlers on the plugin and tab
 * repositories keep the map in step with them. A new tab is attached to every existing plugin, and
 * a new plugin to every existing tab. Removals drop the matching entries, and clearing either
 * repository empties the map. The map is read and written under one private lock; handlers take it
 * and then call public methods that take it again, which C# locks allow on the same thread.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Collections.Generic;
using Catel;
using Catel.Data;

namespace BraleLin.Models
{
    internal class PluginTabAssociator : ModelBase
    {
        #region Fields

        /// <summary>
        /// Supplied by the constructor. Their events drive the map, and the plugin repository also
        /// resolves Ids in GetAssociatedPlugins.
        /// </summary>
        private PluginModelRepository _pluginModelRepo;
        private TabModelRepository _tabModelRepo;
        /// <summary>
        /// Dictionary and List are not thread-safe, so every method here touches Associations only
        /// while holding this lock.
        /// </summary>
        private readonly object _lock = new object();

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Starts with an empty map and subscribes at once. Plugins and tabs already in the
        /// repositories get no entries here, only through later ModelAdded events or through Load.
        /// </summary>
        public PluginTabAssociator(PluginModelRepository pluginModelRepo, TabModelRepository tabModelRepo)
        {
            Argument.IsNotNull("pluginModelRepo", pluginModelRepo);
            Argument.IsNotNull("tabModelRepo", tabModelRepo);

            Associations = new Dictionary<Guid, List<PluginTabModel>>();
            _pluginModelRepo = pluginModelRepo;
            _tabModelRepo = tabModelRepo;

            SubscribeToEvents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelBase" /> class.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo" />.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext" />.</param>
        /// <remarks>
        /// This <see cref="ISerializable" /> constructor uses the <see cref="SerializationConstructorAttribute" /> to
        /// determine whether the constructor should fire the <see cref="ModelBase.Initialized" /> event. By default, this
        /// event is fired for non-serialization constructors, but not for serialization constructors.
        /// </remarks>
        protected PluginTabAssociator(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Maps a plugin Id to that plugin's tab entries. Filled through AddAssociation or Load,
        /// each list holds at most one entry per tab Id. A list can become empty after removals
        /// while its key stays.
        /// </summary>
        public Dictionary<Guid, List<PluginTabModel>> Associations
        {
            get { return GetValue<Dictionary<Guid, List<PluginTabModel>>>(AssociationsProperty); }
            private set { SetValue(AssociationsProperty, value); }
        }

        #endregion

        #region Public Methods & Functions

        /// <summary>
        /// Creates the plugin's list on first use and adds a fresh entry only if the tab has none
        /// yet. Repeated calls, such as from both ModelAdded handlers, therefore never duplicate an
        /// entry.
        /// </summary>
        public void AddAssociation(PluginModelBase pluginModel, TabModel tabModel)
        {
            Argument.IsNotNull("pluginModel", pluginModel);
            Argument.IsNotNull("tabModel", tabModel);

            lock (_lock)
            {
                List<PluginTabModel> tabModels;
                if (!Associations.TryGetValue(pluginModel.Id, out tabModels))
                {
                    tabModels = new List<PluginTabModel>();
                    Associations.Add(pluginModel.Id, tabModels);
                }

                if (tabModels.FirstOrDefault(ptm => ptm.TabId == tabModel.Id) == null)
                    tabModels.Add(new PluginTabModel(tabModel.Id));
            }
        }

        /// <summary>
        /// For each plugin that has entries for both tabs, copies the source tab's entry into the
        /// target's with CopyTo. Plugins missing either entry are skipped, and no entries are
        /// created.
        /// </summary>
        public void CopyAssociations(TabModel fromModel, TabModel toModel)
        {
            Argument.IsNotNull("fromModel", fromModel);
            Argument.IsNotNull("toModel", toModel);

            lock (_lock)
            {
                foreach (var pair in Associations)
                {
                    var fromPluginTabModel = pair.Value.Find(ptm => ptm.TabId == fromModel.Id);
                    var toPluginTabModel = pair.Value.Find(ptm => ptm.TabId == toModel.Id);

                    if (fromPluginTabModel != null && toPluginTabModel != null)
                        fromPluginTabModel.CopyTo(toPluginTabModel);
                }
            }
        }

        /// <summary>
        /// Runs CopyBesidesDisabled from the source tab's entry onto every entry of this one
        /// plugin, the source entry included. Does nothing if the plugin has no list or no entry
        /// for the source tab.
        /// </summary>
        public void CopyToAllTab(PluginModelBase pluginModel, TabModel fromModel)
        {
            Argument.IsNotNull("pluginModel", pluginModel);
            Argument.IsNotNull("fromModel", fromModel);

            lock (_lock)
            {
                List<PluginTabModel> tabModels;
                if (Associations.TryGetValue(pluginModel.Id, out tabModels) && tabModels != null)
                {
                    var fromPluginTabModel = tabModels.Find(ptm => ptm.TabId == fromModel.Id);
                    if (fromPluginTabModel != null)
                    {
                        tabModels.ForEach(ptm =>
                        {
                            fromPluginTabModel.CopyBesidesDisabled(ptm);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Drops the tab's entry from the plugin's list but keeps the plugin key, even when the
        /// list ends up empty.
        /// </summary>
        public void RemoveAssociation(PluginModelBase pluginModel, TabModel tabModel)
        {
            Argument.IsNotNull("pluginModel", pluginModel);
            Argument.IsNotNull("tabModel", tabModel);

            lock (_lock)
            {
                List<PluginTabModel> tabModels;
                if (!Associations.TryGetValue(pluginModel.Id, out tabModels))
                    return;

                tabModels.RemoveAll(ptm => ptm.TabId == tabModel.Id);
            }
        }

        /// <summary>
        /// Removes every plugin key. Both Cleared handlers call this.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                Associations.Clear();
            }
        }

        /// <summary>
        /// True when an entry exists, whatever its Disabled flag. Null arguments give false instead
        /// of throwing.
        /// </summary>
        public bool IsAssociated(PluginModelBase pluginModel, TabModel tabModel)
        {
            if (pluginModel == null || tabModel == null)
                return false;

            lock (_lock)
            {
                List<PluginTabModel> tabModels;
                if (!Associations.TryGetValue(pluginModel.Id, out tabModels))
                    return false;

                return (tabModels.FirstOrDefault(ptm => ptm.TabId == tabModel.Id) != null);
            }
        }

        /// <summary>
        /// Unlike IsAssociated, this needs at least one entry whose Disabled flag is false. A
        /// plugin with only disabled entries, or with an empty list, gives false.
        /// </summary>
        public bool IsAssociatedWithAny(PluginModelBase pluginModel)
        {
            if (pluginModel == null)
                return false;

            lock (_lock)
            {
                List<PluginTabModel> tabModels;
                if (!Associations.TryGetValue(pluginModel.Id, out tabModels))
                    return false;

                return tabModels.Any(ptm => !ptm.Disabled);
            }
        }

        /// <summary>
        /// Returns null when either argument is null or the plugin has no entry for the tab.
        /// Disabled entries are returned too.
        /// </summary>
        public PluginTabModel GetPluginTabModel(PluginModelBase pluginModel, TabModel tabModel)
        {
            if (pluginModel == null || tabModel == null)
                return null;

            lock (_lock)
            {
                List<PluginTabModel> tabModels;
                if (!Associations.TryGetValue(pluginModel.Id, out tabModels))
                    return null;

                return tabModels.FirstOrDefault(ptm => ptm.TabId == tabModel.Id);
            }
        }

        /// <summary>
        /// Collects the plugins that have a non-disabled entry for the tab, resolving each key
        /// against the plugin repository and skipping Ids it doesn't hold. A null tab gives an
        /// empty list, not null, and the order follows the dictionary's enumeration.
        /// </summary>
        public List<PluginModelBase> GetAssociatedPlugins(TabModel model)
        {
            List<PluginModelBase> pluginModels = new List<PluginModelBase>();
            if (model == null)
                return pluginModels;

            lock (_lock)
            {
                foreach (var pair in Associations)
                {
                    var ptm = pair.Value?.FirstOrDefault(t => t.TabId == model.Id && !t.Disabled);
                    if (ptm != null)
                    {
                        var pluginModel = _pluginModelRepo.Models
                            .FirstOrDefault(m => m.Id == pair.Key);

                        if (pluginModel != null)
                            pluginModels.Add(pluginModel);
                    }
                }
            }

            return pluginModels;
        }

        /// <summary>
        /// Writes one Plugin element with an Id attribute per key, and inside it one Tab element
        /// per entry filled by that entry's own Save. All of it sits in a single
        /// PluginTabAssociator element appended to the parent. A plugin whose list is empty still
        /// gets a Plugin element with no Tab children.
        /// </summary>
        public void Save(XmlElement parentElement)
        {
            Argument.IsNotNull("parentElement", parentElement);

            lock (_lock)
            {
                var xmlDoc = parentElement.OwnerDocument;

                var pluginTabAssociatorElement = xmlDoc.CreateElement(s_pluginTabAssociator);

                foreach (var pair in Associations)
                {
                    var pluginTabModels = pair.Value;
                    if (pluginTabModels != null)
                    {
                        var pluginElement = xmlDoc.CreateElement(s_plugin);
                        pluginElement.SetAttribute(s_id, pair.Key.ToString());

                        foreach (var pluginTabModel in pluginTabModels)
                        {
                            var tabElement = xmlDoc.CreateElement(s_tab);
                            pluginTabModel.Save(tabElement);
                            pluginElement.AppendChild(tabElement);
                        }

                        pluginTabAssociatorElement.AppendChild(pluginElement);
                    }
                }

                parentElement.AppendChild(pluginTabAssociatorElement);
            }
        }

        /// <summary>
        /// Clears the map first, so a parent without a PluginTabAssociator child leaves it empty
        /// rather than keeping old entries. Plugin elements whose Id is not a valid Guid are
        /// skipped.
        /// </summary>
        public void Load(XmlElement parentElement)
        {
            Argument.IsNotNull("parentElement", parentElement);

            lock (_lock)
            {
                Associations.Clear();

                var pluginTabAssociatorElement =
                    parentElement.SelectSingleNode(s_pluginTabAssociator) as XmlElement;
                if (pluginTabAssociatorElement != null)
                {
                    foreach (var pluginNode in pluginTabAssociatorElement.SelectNodes(s_plugin))
                    {
                        var pluginElement = pluginNode as XmlElement;
                        Guid id;
                        if (pluginElement != null && Guid.TryParse(pluginElement.GetAttribute(s_id), out id))
                        {
                            var tabModels = new List<PluginTabModel>();
                            foreach (var tabNode in pluginElement.SelectNodes(s_tab))
                            {
                                var tabElement = tabNode as XmlElement;
                                if (tabElement != null)
                                {
                                    var model = PluginTabModel.CreateFromXmlElement(tabElement);
                                    // Keeps the first entry for each tab Id within one plugin and
                                    // ignores later duplicates.
                                    if (tabModels.Find(t => t.TabId == model.TabId) == null)
                                        tabModels.Add(model);
                                }
                            }

                            // A plugin left with no entries gets no key, so an empty Plugin
                            // element written by Save disappears on reload. The indexer lets a
                            // repeated plugin Id replace the earlier list instead of throwing, as
                            // Add would.
                            if (tabModels.Count > 0)
                                Associations[id] = tabModels;
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Wires the add, remove and clear events of both repositories to the handlers below.
        /// </summary>
        private void SubscribeToEvents()
        {
            _pluginModelRepo.ModelRemoved += _pluginModelRepo_ModelRemoved;
            _pluginModelRepo.Cleared += _pluginModelRepo_Cleared;
            _pluginModelRepo.ModelAdded += _pluginModelRepo_ModelAdded;

            _tabModelRepo.ModelRemoved += _tabModelRepo_ModelRemoved;
            _tabModelRepo.Cleared += _tabModelRepo_Cleared;
            _tabModelRepo.ModelAdded += _tabModelRepo_ModelAdded;
        }

        /// <summary>
        /// Gives the new tab an entry under every plugin the repository holds now; AddAssociation
        /// skips plugins that already have one.
        /// </summary>
        private void _tabModelRepo_ModelAdded(object sender, RepositoryChangedEventArgs<TabModel> e)
        {
            if (e?.Data == null)
                return;

            lock (_lock)
            {
                foreach (var pluginModel in _pluginModelRepo.Models)
                {
                    AddAssociation(pluginModel, e.Data);
                }
            }
        }

        /// <summary>
        /// Gives the new plugin an entry for every tab the repository holds now.
        /// </summary>
        private void _pluginModelRepo_ModelAdded(object sender, RepositoryChangedEventArgs<PluginModelBase> e)
        {
            if (e?.Data == null)
                return;

            lock (_lock)
            {
                foreach (var tabModel in _tabModelRepo.Models)
                {
                    AddAssociation(e.Data, tabModel);
                }
            }
        }

        /// <summary>
        /// Removes the plugin's whole list. Missing event data maps to Guid.Empty, which removes
        /// only a list stored under that key, if there is one.
        /// </summary>
        private void _pluginModelRepo_ModelRemoved(object sender, RepositoryChangedEventArgs<PluginModelBase> e)
        {
            lock (_lock)
            {
                Associations.Remove(e?.Data?.Id ?? Guid.Empty);
            }
        }

        private void _pluginModelRepo_Cleared(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Strips the removed tab's entries from every plugin's list. Plugin keys stay even if
        /// their list becomes empty.
        /// </summary>
        private void _tabModelRepo_ModelRemoved(object sender, RepositoryChangedEventArgs<TabModel> e)
        {
            lock (_lock)
            {
                foreach (var pair in Associations)
                {
                    pair.Value.RemoveAll(tpm => tpm.TabId == (e?.Data?.Id ?? Guid.Empty));
                }
            }
        }

        private void _tabModelRepo_Cleared(object sender, EventArgs e)
        {
            Clear();
        }

        #endregion

        #region Constants

        private static readonly string s_pluginTabAssociator = "PluginTabAssociator";
        private static readonly string s_plugin = "Plugin";
        private static readonly string s_id = "Id";
        private static readonly string s_tab = "Tab";

        #endregion

        #region Property Data

        public static readonly PropertyData AssociationsProperty = RegisterProperty("Associations",
            typeof(Dictionary<Guid, List<PluginTabModel>>));

        #endregion
    }
}
