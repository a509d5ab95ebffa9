/*
 * Registers the app's view models and services in the shared SimpleIoc container and sets that
 * container as the CommonServiceLocator provider, so lookups through either use the same
 * registrations.
 */
using Common.Models;
using Common.ViewModels;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using QuabeVik.Core.Models;
using QuabeVik.Core.Services;

namespace QuabeVik.ViewModels
{
	public class ViewModelLocator
	{
		SimpleIoc container;

		public ViewModelLocator()
		{
			ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

			container = SimpleIoc.Default;
			container.Register<AppRuntimePermissions>();

			container.Register<MainViewModel>();
			container.Register<ConnectViewModel>();
			container.Register<SettingsViewModel>();
			container.Register<HelpViewModel>();
			container.Register<TagWriter>();
		}
	}
}
