using System.Linq;

namespace CyvaLix.DataTransform.Interfaces
{
    /// <summary>
    /// Computes transformed values and marks which transforms fit a given column set.
    /// </summary>
    public interface IDataTransformService
    {
        /// <summary>
        /// Transforms actual result values when read from analog columns
        /// new values = A +(B+C)*y
        /// </summary>
        /// <param name="dataTransform">IDataTransform used for transform</param>
        /// <param name="x">value of x</param>
        /// <param name="y">value of y</param>
        /// <param name="z">value of z</param>
        /// <returns></returns>
        double ApplyTransForm(IDataTransform dataTransform, double x, double y, double z);


        /// <summary>
        /// Batch process of checking if a transform can be applied to a Column list.
        /// marks as applied if successfull
        /// </summary>
        /// <param name="dataTransformList">list with dataTransforms</param>
        /// <param name="columnlist">Available columns</param>
        void CheckTransformListApplicable(IDataTransformList dataTransformList, Database.Column[] columnlist);

        
        /// <summary>
        /// Transforms actual result values when read from analog columns
        /// new values = A +(B+C)*y
        /// </summary>
        /// <param name="dataTransform">IDataTransform With the transform parameters</param>
        /// <param name="values">double array with values</param>
        /// <param name="columns">Correspondent Column values</param>
        /// <returns></returns>
        double ApplyTransForm(IDataTransform dataTransform, double[] values, Database.Column[] columns);

       
    }
}
