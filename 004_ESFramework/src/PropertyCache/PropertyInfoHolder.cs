/*
 * Holds a PropertyInfo array, set through the constructor or the setter and returned as the same
 * array reference.
 */
using System.Reflection;

namespace PropertyCache
{
    class PropertyInfoHolder
    {
        private PropertyInfo[] propertyInfos;

        public PropertyInfoHolder()
        {
        }

        public PropertyInfoHolder(PropertyInfo[] infos)
        {
            propertyInfos = infos;
        }

        public PropertyInfo[] GetPropertyInfos()
        {
            return propertyInfos;
        }

        public void SetPropertyInfos(PropertyInfo[] infos)
        {
            propertyInfos = infos;
        }
    }
}
