/*
 * Base for title plugin models built on Catel's ModelBase. Each model is identified by a Guid that
 * sets equality, the hash code and the Id attribute written by Save and read by Load. The public
 * constructor gives a new Id, while the protected one keeps a given Id, for rebuilding a known
 * plugin. Clone makes a shallow copy that keeps the Id and plugin manager and then calls OnClone
 * for subclass fix-ups. Subclasses must provide SetCurrentProjectPath and may extend Save, Load
 * and Dispose(bool).
 */
using System;
using System.Linq;
using System.Xml;
using Catel.Data;
using Catel;


namespace BraleLin.Models
{
    /// <summary>
    /// Base class for SL board title plugin view model
    /// </summary>
    internal abstract class PluginModelBase : ModelBase, ICloneable, IDisposable
    {        
        #region Private        
        /// <summary>
        /// Plugin ID used in internal systems
        /// </summary>
        Guid _id;
        /// <summary>
        /// Plugin manager
        /// </summary>
        TitlePluginManager _titlePluginMgr;
        /// <summary>
        /// Tells if object has been disposed already
        /// </summary>
        bool disposedValue;
        #endregion

        #region Properties
        /// <summary>
        /// Returns unique ID associated with this model
        /// </summary>
        public Guid Id { get => _id; private set => _id = value; }
        /// <summary>
        /// Returns <see cref="TitlePluginManager"/> assotiated with this model
        /// </summary>
        public TitlePluginManager TitlePluginMgr { get => _titlePluginMgr; }
        #endregion

        #region Constructors
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="titlePluginManager">Plugin manager instatnce</param>
        public PluginModelBase(TitlePluginManager titlePluginManager)
        {
            // A plugin manager is required by both constructors, so TitlePluginMgr is never null.
            Argument.IsNotNull("titlePluginManager", titlePluginManager);
            _titlePluginMgr = titlePluginManager;
            // Every newly created plugin gets its own Id; Load can replace it later.
            Id = Guid.NewGuid();
        }
        /// <summary>
        /// Protected class constructor
        /// </summary>
        /// <param name="id">Plugin's unique Id</param>
        /// <param name="titlePluginManager">Title plugin manager instance</param>
        protected PluginModelBase(Guid id, TitlePluginManager titlePluginManager)
        {
            Argument.IsNotNull("titlePluginManager", titlePluginManager);
            _titlePluginMgr = titlePluginManager;
            // Keeps the given Id unchanged, so the model counts as equal to any other model that
            // has the same Id.
            _id = id;
        }
        #endregion

        /// <summary>
        /// Sets current project path
        /// </summary>
        /// <param name="fileName"></param>
        public abstract void SetCurrentProjectPath(string fileName);

        #region ICloneable interface implementation
        /// <summary>
        /// Perform object cloning
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The copy is shallow, so it keeps the same Id and therefore equals the original, and
            // it shares the same TitlePluginManager. Subclasses that need a separate identity or
            // separate reference-type state must set it in OnClone.
            var clonedObject = this.MemberwiseClone() as PluginModelBase;
            OnClone(clonedObject);
            return clonedObject;
        }
        /// <summary>
        /// Perform all class-specific operations on cloned object
        /// </summary>
        /// <param name="newObject">New cloned object</param>
        protected virtual void OnClone(PluginModelBase newObject)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Saves object common properties to XML element
        /// </summary>
        /// <param name="element"></param>
        public virtual void Save(XmlElement element)
        {
            // Only the base Id attribute is written; overrides should call this and add their own
            // attributes to the same element.
            Argument.IsNotNull("element", element);

            // Save plugin ID
            element.SetAttribute("Id", Id.ToString());
        }
        /// <summary>
        /// Loads object common properties from specified XML element
        /// </summary>
        /// <param name="element"></param>
        public virtual void Load(XmlElement element)
        {
            // A null element leaves the model unchanged instead of throwing.
            if (element == null)
                return;

            // Load plugin properties
            if (!Guid.TryParse(element.GetAttribute("Id"), out Guid guid))
                guid = Guid.NewGuid();
            // If the Id attribute is missing or not a valid Guid, a new Id is generated. Because
            // Equals and GetHashCode use the Id, a model should not be loaded while it sits in a
            // hashed collection.
            Id = guid;
        }
        #endregion

        #region Object methods overloads

        public override bool Equals(object obj)
        {
            // Models are compared by Id only, whatever their subclass or other property values.
            if (obj == null || !(obj is PluginModelBase))
            {
                return false;
            }
            return this._id == ((PluginModelBase)obj)._id;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        #endregion

        #region IDisposable interface implementation
        /// <summary>
        /// Releases object resources
        /// </summary>
        /// <param name="disposing">true if called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool disposing)
        {
            // The base only records that disposal happened; overrides release their own resources
            // and should call this.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        /// <summary>
        /// Releases object resources
        /// </summary>
        public void Dispose()
        {
            // Always passes true, meaning disposal was requested by code; this class defines no
            // finalizer that passes false.
            Dispose(true);
        }
        #endregion
    }
}
