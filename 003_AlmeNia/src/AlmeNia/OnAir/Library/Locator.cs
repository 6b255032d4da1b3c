/*
 * Registers the persistence layer, the two view models and the client service in the default
 * SimpleIoc container, and points the common service locator at that container. The static
 * properties then resolve each type through that locator on demand.
 */
using AlmeNia.OnAir.Library.Persist;
using AlmeNia.OnAir.Library.Rpc;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using System.Diagnostics;

namespace AlmeNia.OnAir.Library
{
    public class Locator
    {
        public static bool IsInitialized = false;
        /// <summary>
        /// The static constructor runs once, before the first use of any static member, including a
        /// read of IsInitialized. So reading that flag triggers registration first.
        /// </summary>
        static Locator()
        {
            // The properties below resolve through ServiceLocator.Current, so this provider must
            // be set before any of them is read. Running it in the static constructor guarantees
            // that.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<OptViewModel>();
            SimpleIoc.Default.Register<AppsViewModel>();
            SimpleIoc.Default.Register<SqlLitePersistence>();
            SimpleIoc.Default.Register<A5ClientService>();
            Log.Debug("Locator ctor initialized");
            IsInitialized = true;

        }
        public static SqlLitePersistence Persistence
        {
            // With a type registered without a key, SimpleIoc's GetInstance returns the same
            // cached instance on every call.
            get { return ServiceLocator.Current.GetInstance<SqlLitePersistence>(); }
        }
        public static OptViewModel OptViewModel
        {
            get { return ServiceLocator.Current.GetInstance<OptViewModel>(); }
        }
        public static AppsViewModel AppsViewModel
        {
            get { return ServiceLocator.Current.GetInstance<AppsViewModel>(); }
        }
        public static A5ClientService A5ClientService
        {
            get { return ServiceLocator.Current.GetInstance<A5ClientService>(); }
        }
    }
}
