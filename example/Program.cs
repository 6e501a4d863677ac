using System;
using Welririx.Core.CXD;
using Example.Shop;

namespace Example.Shop
{
    /// <summary>Anything that holds products.</summary>
    public class Container
    {
        /// <summary>Takes every product out.</summary>
        public void Clear()
        {
        }
    }

    /// <summary>The basket as its callers see it.</summary>
    public interface IBasket
    {
        void Add(string product);
    }

    /// <summary>A customer's basket.</summary>
    public class Basket : Container, IBasket
    {
        /// <summary>Puts one product in the basket.</summary>
        public void Add(string product)
        {
        }

        /// <summary>Puts a number of one product in the basket.</summary>
        public void Add(string product, int count)
        {
        }

        /// <summary>The number of products in the basket.</summary>
        public int Count
        {
            get { return 0; }
        }
    }
}

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // Compiles this program's own doc file into the CXD document that Welririx8.config names.
            new CXDCompiler(AppContext.BaseDirectory).CompileAndSave("Welririx.cxd");

            Type basket = typeof(Basket);
            using (WelririxCXDReader reader = new WelririxCXDReader())
            {
                Console.WriteLine("Basket.Add(string):      " + reader.GetDescForMember(basket, basket.GetMethod("Add", new Type[] { typeof(string) })));
                Console.WriteLine("Basket.Add(string, int): " + reader.GetDescForMember(basket, basket.GetMethod("Add", new Type[] { typeof(string), typeof(int) })));
                Console.WriteLine("Basket.Count:            " + reader.GetDescForMember(basket, basket.GetProperty("Count")));
                Console.WriteLine("Basket.Clear:            " + reader.GetDescForMember(basket, basket.GetMethod("Clear")));
                Console.WriteLine("IBasket.Add(string):     " + reader.GetDescForMember(typeof(IBasket), typeof(IBasket).GetMethod("Add")));
            }
        }
    }
}
