/*
 * Wraps an Autofac container so callers can resolve services by type through a small interface; a
 * type that isn't registered makes Autofac throw.
 */
using Autofac;

namespace Oblatix.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }

    public class ServiceLocator : IServiceLocator
    {
        private readonly IContainer container;

        public ServiceLocator(IContainer container)
        {
            this.container = container;
        }

        public T GetInstance<T>() => container.Resolve<T>();
    }
}
