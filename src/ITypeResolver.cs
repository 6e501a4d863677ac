/*
 * Maps a Type to the namespace and class name used as the two lookup keys; the Welririx version
 * uses the type's own names, except for interfaces, whose class name comes from Moniker.
 */
using System;

namespace Welririx.Core.CXD
{
    public interface ITypeResolver
    {
        string Namespace(Type type);

        string ClassName(Type type);
    }

    public class WelririxTypeResolver : ITypeResolver
    {
        #region ITypeResolver Members

        public string Namespace(Type type)
        {
            return type.Namespace;
        }

        public string ClassName( Type type )
        {
            string result = type.Name;
            if (type.IsInterface == true)
            {
                result = Welririx.Core.Business.Moniker.GetCompName(Welririx.Core.Business.Moniker.GetMonikerName(type));
            }
            return result;
        }

        #endregion
    }
}
