using System;
using System.Linq;
using CyvaLix.DataTransform.Interfaces;

namespace CyvaLix.DataTransform.Service
{
    /// <summary>
    /// Evaluates analog transforms and decides which ones fit the columns of a result set.
    /// </summary>
    class AnalogTransformService : IDataTransformService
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
        public double ApplyTransForm(IDataTransform dataTransform, double x, double y, double z)
        {
            // Unknown and _none types fall through and return y unchanged.
            double NewY = y;
            switch (dataTransform.transformType)
            {
                case DataTransformType._none:
                    break;
                case DataTransformType._translin:
                    NewY = dataTransform.A + dataTransform.B * y;
                    break;
                case DataTransformType._transexp:
                    // Casting to float drops precision and turns results beyond float range into
                    // infinity; A=0, B=1, y=1 gives about 2.7182817.
                    NewY = ((float)Math.Exp(dataTransform.A + dataTransform.B * y));
                    break;
                case DataTransformType._trans10exp:
                    // exp(ln10 * v) equals 10^v; A=1, B=1, y=1 gives about 100.
                    NewY = ((float)Math.Exp(Math.Log(10) * (dataTransform.A + dataTransform.B * y)));
                    break;
                case DataTransformType._translinX:
                    // C is used only by _translinX, where x adds C*x to the linear result.
                    NewY = dataTransform.A + dataTransform.B * y + dataTransform.C * x;
                    break;
                default:
                    break;
            }
            return NewY;
        }

        /// <summary>
        /// Transforms actual result values when read from analog columns
        /// new values = A +(B+C)*y
        /// </summary>
        /// <param name="dataTransform">IDataTransform With the transform parameters</param>
        /// <param name="values">double array with values</param>
        /// <param name="columns">Correspondent Column values</param>
        /// <returns></returns>
        public double ApplyTransForm(IDataTransform dataTransform, double[] values, Database.Column[] columns)
        {
            // Columns that are absent from the row give 0.0, so a transform that was not checked
            // first still runs on zeros.
            int index = Array.IndexOf(columns, dataTransform.x);
            double x = (index >= 0) ? values[index] : 0.0;
            int index1 = Array.IndexOf(columns, dataTransform.y);
            double y = (index1 >= 0) ? values[index1] : 0.0;
            int index2 = Array.IndexOf(columns, dataTransform.z);
            double z = (index2 >= 0) ? values[index2] : 0.0;

            return ApplyTransForm(dataTransform, x, y, z);
        }

        /// <summary>
        /// Batch process of checking if a transform can be applied to a Column list.
        /// marks as applied if successfull
        /// </summary>
        /// <param name="dataTransformList">list with dataTransforms</param>
        /// <param name="columnlist">Available columns</param>
        public void CheckTransformListApplicable(IDataTransformList dataTransformList, Database.Column[] columnlist)
        {
            // A null or empty list leaves nothing to mark.
            if (dataTransformList != null && dataTransformList.Count() > 0)
            {
                for (int i = 0; i < dataTransformList.Count(); i++)
                {
                    IDataTransform dataTransform = dataTransformList.Item(i);

                    // Cleared first so a flag left over from an earlier column set never survives.
                    dataTransform.applied = false;

                    if (dataTransform.targetColumn != Database.Column.Zero)
                    {
                        // The target column must be present and so must every column the transform
                        // reads.
                        dataTransform.applied = columnlist.Contains(dataTransform.targetColumn) && CheckCalcColumns(dataTransform, columnlist);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a transform can be applied or not
        /// </summary>
        /// <param name="dataTransform">IDataTransform withe the transform parameters</param>
        /// <param name="columns">Available columns</param>
        /// <returns></returns>
        private bool CheckCalcColumns(IDataTransform dataTransform, Database.Column[] columns)
        {
            // _none and unknown types are never applicable.
            bool Ok = false;
            switch (dataTransform.transformType)
            {
                case DataTransformType._none:
                    break;
                case DataTransformType._translinX:
                    Ok = columns.Contains(dataTransform.y) && columns.Contains(dataTransform.x);
                    break;
                case DataTransformType._translin:
                case DataTransformType._transexp:
                case DataTransformType._trans10exp:
                    Ok = columns.Contains(dataTransform.y);
                    break;
                default:
                    break;
            }
            return Ok;
        }



    }
}
