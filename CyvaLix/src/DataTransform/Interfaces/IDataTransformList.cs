namespace CyvaLix.DataTransform.Interfaces
{
    /// <summary>
    /// Ordered transform collection; items are only added and read by index.
    /// </summary>
    public interface IDataTransformList
    {

        /// <summary>
        /// Adds a transform to the list, returns new object
        /// </summary>
        /// <returns></returns>
        IDataTransform Add();


        /// <summary>
        /// Gets obj by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IDataTransform Item(int index);


        /// <summary>
        /// Returns Count
        /// </summary>
        /// <returns></returns>
        int Count();
        
    }
}
