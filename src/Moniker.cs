using System;

namespace Welririx.Core.Business
{
    /// <summary>
    /// The part of Welririx.Core's business layer that this library uses: names the business
    /// component that is late bound behind an interface.
    /// </summary>
    public static class Moniker
    {
        /// <summary>
        /// The full name of the component behind an interface: its namespace and its name without
        /// the leading "I" (Shop.Sales.IOrder gives Shop.Sales.Order).
        /// </summary>
        public static string GetMonikerName(Type type)
        {
            return type.Namespace + "." + type.Name.Substring(1);
        }

        /// <summary>
        /// The component's own name, the part after the moniker's last dot.
        /// </summary>
        public static string GetCompName(string moniker)
        {
            return moniker.Substring(moniker.LastIndexOf('.') + 1);
        }
    }
}
