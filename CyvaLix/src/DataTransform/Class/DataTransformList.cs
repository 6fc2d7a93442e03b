using System.Collections.Generic;
using CyvaLix.DataTransform.Interfaces;

namespace CyvaLix.DataTransform.Class
{
    /// <summary>
    /// Ordered List of IDataTransform. Generic class used to create an obj of IDataTransform
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class DataTransformList<T> : IDataTransformList where T : IDataTransform, new()
    {
        /// <summary>
        /// Adds a transform to the list, returns new object
        /// </summary>
        /// <returns></returns>
        public IDataTransform Add()
        {
            // The new() constraint lets the list create the item itself, so callers only see the
            // IDataTransform it returns.
            var fe = new T();
            items.Add(fe);
            return (IDataTransform)fe;
        }

        /// <summary>
        /// Returns Count
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            // Number of transforms added so far; items are never removed.
            return items.Count;
        }

        /// <summary>
        /// Gets obj by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IDataTransform Item(int index)
        {
            // Index follows the order of Add calls; an out-of-range index throws from List.
            return (IDataTransform)items[index];
        }

        #region Privates

        // Internal list of IDataTransform
        private List<T> items = new List<T>();

        #endregion

    }
}
