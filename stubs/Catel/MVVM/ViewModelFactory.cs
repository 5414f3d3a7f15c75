// Stand-in for Catel's view-model factory (Catel is not served by the package registry).
using System;
using System.Linq;
using Catel.IoC;

namespace Catel.MVVM
{
    public interface IViewModelFactory
    {
        IViewModel CreateViewModel(Type viewModelType, object dataContext);

        TViewModel CreateViewModel<TViewModel>(object dataContext);
    }

    /// <summary>
    /// Picks the constructor whose first parameter takes the data context (a Tuple, a model...);
    /// without such a constructor, or without a context, every parameter comes from the locator.
    /// </summary>
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly ServiceLocator _serviceLocator;

        public ViewModelFactory(IServiceLocator serviceLocator)
        {
            _serviceLocator = (ServiceLocator)serviceLocator;
        }

        public IViewModel CreateViewModel(Type viewModelType, object dataContext)
        {
            if (dataContext != null && HasConstructorFor(viewModelType, dataContext))
            {
                return (IViewModel)_serviceLocator.CreateInstance(viewModelType, dataContext);
            }
            return (IViewModel)_serviceLocator.CreateInstance(viewModelType);
        }

        public TViewModel CreateViewModel<TViewModel>(object dataContext)
        {
            return (TViewModel)CreateViewModel(typeof(TViewModel), dataContext);
        }

        private static bool HasConstructorFor(Type viewModelType, object dataContext)
        {
            return viewModelType.GetConstructors().Any(c => c.GetParameters().FirstOrDefault()?.ParameterType.IsInstanceOfType(dataContext) == true);
        }
    }
}
