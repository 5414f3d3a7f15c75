// Stand-in for Catel's view-model attributes (Catel is not served by the package registry).
using System;

namespace Catel.MVVM
{
    /// <summary>
    /// Marks a view-model property that holds a model; the model gets BeginEdit when it is set,
    /// EndEdit when the view model is saved and CancelEdit when it is cancelled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ModelAttribute : Attribute
    {
        public bool SupportIEditableObject { get; set; } = true;
    }

    /// <summary>
    /// Keeps a view-model property in step with a property of one of its models, both ways.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ViewModelToModelAttribute : Attribute
    {
        public ViewModelToModelAttribute(string model, string property = "")
        {
            Model = model;
            Property = property;
        }

        public string Model { get; }

        public string Property { get; }
    }

    /// <summary>
    /// The view model is told of property changes of every live view model of the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class InterestedInAttribute : Attribute
    {
        public InterestedInAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }
}
