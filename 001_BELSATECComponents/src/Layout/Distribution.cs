namespace BELSATEC.Components.Layout
{
    /// <summary>Detemrines how column widths and row heights are distributed as pixel sizes.</summary>
    public enum Distribution
    {
        /// <summary>Distributes proportional sizes to childrens by order.</summary>
        First = 0,

        /// <summary>Distributes proportional sizes to the biggest childrens first.</summary>
        Biggest = 1
    }
}
