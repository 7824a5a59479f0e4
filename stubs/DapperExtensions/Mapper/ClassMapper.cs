// Replaces the DapperExtensions library (not served by NuGet): class mappers that choose which
// properties of a model are columns. A model without its own mapper in its assembly is auto mapped.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DapperExtensions.Mapper
{
    /// <summary>
    /// Maps a model to the table named after its class; the property Id is the identity key.
    /// </summary>
    public class ClassMapper<T> : IClassMapper
        where T : class
    {
        private readonly List<PropertyMap> m_properties = new List<PropertyMap>();

        string IClassMapper.TableName => typeof(T).Name;

        IEnumerable<PropertyInfo> IClassMapper.Columns => m_properties.Where(p => !p.Ignored).Select(p => p.Property);

        /// <summary>
        /// Maps the property of the expression, e.g. to ignore it before AutoMap.
        /// </summary>
        protected PropertyMap Map(Expression<Func<T, object>> expression)
        {
            var map = new PropertyMap(typeof(T).GetProperty(Predicates.PropertyName(expression)));
            m_properties.Add(map);
            return map;
        }

        /// <summary>
        /// Maps every public property that is not mapped yet.
        /// </summary>
        protected void AutoMap()
        {
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && m_properties.All(p => p.Property.Name != property.Name))
                {
                    m_properties.Add(new PropertyMap(property));
                }
            }
        }
    }

    /// <summary>
    /// One mapped property.
    /// </summary>
    public sealed class PropertyMap
    {
        internal PropertyMap(PropertyInfo property)
        {
            Property = property;
        }

        internal PropertyInfo Property { get; }

        internal bool Ignored { get; private set; }

        /// <summary>
        /// Keeps the property out of every statement.
        /// </summary>
        public PropertyMap Ignore()
        {
            Ignored = true;
            return this;
        }
    }

    internal interface IClassMapper
    {
        string TableName { get; }

        IEnumerable<PropertyInfo> Columns { get; }
    }

    internal sealed class AutoClassMapper<T> : ClassMapper<T>
        where T : class
    {
        public AutoClassMapper()
        {
            AutoMap();
        }
    }

    /// <summary>
    /// Finds, once per model, the ClassMapper that the model's assembly declares for it.
    /// </summary>
    internal static class ClassMappers
    {
        private static readonly ConcurrentDictionary<Type, IClassMapper> s_mappers = new ConcurrentDictionary<Type, IClassMapper>();

        public static IClassMapper Get(Type modelType)
        {
            return s_mappers.GetOrAdd(modelType, Create);
        }

        private static IClassMapper Create(Type modelType)
        {
            var mapperBase = typeof(ClassMapper<>).MakeGenericType(modelType);
            Type[] types;
            try
            {
                types = modelType.Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }

            var mapperType = types.FirstOrDefault(t => !t.IsAbstract && mapperBase.IsAssignableFrom(t))
                             ?? typeof(AutoClassMapper<>).MakeGenericType(modelType);
            return (IClassMapper)Activator.CreateInstance(mapperType);
        }
    }
}
