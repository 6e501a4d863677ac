namespace Shop.Sales
{
    /// <summary>
    /// A document
    ///     of the shop.
    /// </summary>
    public class Document
    {
        /// <summary>Prints the document.</summary>
        public void Print()
        {
        }
    }

    /// <summary>The order as its callers see it.</summary>
    public interface IOrder
    {
        void Ship();
    }

    /// <summary>An order placed in the shop.</summary>
    public class Order : Document, IOrder
    {
        /// <summary>The number of lines.</summary>
        public int Lines;

        /// <summary>Opens an order for a customer.</summary>
        public Order(string customer)
        {
        }

        /// <summary>The customer of the order.</summary>
        public string Customer
        {
            get { return null; }
        }

        /// <summary>Where the order's data comes from.</summary>
        public string BaseDataSource
        {
            get { return null; }
        }

        /// <summary>Ships the order.</summary>
        public void Ship()
        {
        }

        /// <summary>Ships the order to an address.</summary>
        public void Ship(string address)
        {
        }
    }
}
