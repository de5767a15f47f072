namespace Fdi.Ui.ViewModel
{
    /// <summary>
    /// A pair of items.
    /// </summary>
    public class CustomTuple<T1, T2>
    {
        /// <summary>
        /// The items are set only here and cannot change later.
        /// </summary>
        public CustomTuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; }

        public T2 Item2 { get; }
    }
}
