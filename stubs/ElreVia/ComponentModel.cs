// Stand-in of the ElreVia host: its component model, which registers the host's services and injects them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PELTELOR.ElreVia.Core.ComponentModel
{
  public sealed class ComponentModel
  {
    public static ComponentModel Singleton { get; set; } = new ComponentModel();

    private readonly List<object> _instances = new List<object>();

    public void Register(object instance) => _instances.Add(instance);

    public IEnumerable<T> GetAll<T>() => _instances.OfType<T>();

    public T Get<T>() => GetAll<T>().First();

    public void InjectDependencies(object target, Type type)
    {
      foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
      {
        var provider = property.IsDefined(typeof(InjectSingleInstanceAttribute)) ? typeof(SingleProvider<>)
          : property.IsDefined(typeof(InjectMultipleInstancesAttribute)) ? typeof(MultipleProvider<>) : null;
        if (provider != null)
          property.SetValue(target, Activator.CreateInstance(provider.MakeGenericType(property.PropertyType.GetGenericArguments())));
      }
      (target as IDependencyInjectable)?.InjectionComplete();
    }

    // The providers ask the registry each time, so a host that is set up anew serves its new instances.
    private sealed class SingleProvider<T> : ISharedSingleInstanceProvider<T>
    {
      public T Value => Singleton.Get<T>();
    }

    private sealed class MultipleProvider<T> : ISharedMultipleInstancesProvider<T>
    {
      public IEnumerable<T> Value => Singleton.GetAll<T>();
    }
  }
}
