namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// The value of one quantity: an int for Q_COUNT, a double otherwise.
    /// </summary>
    public class QuantityValue
    {
        public object Value { get; set; }
    }
}
