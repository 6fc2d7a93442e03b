using System;
using CyvaLix.DataTransform.Interfaces;

namespace CyvaLix.DataTransform.Class
{
    /// <summary>
    /// Parameter set for one analog transform; the defaults give a _none transform with no target
    /// column, so it is never marked applied.
    /// </summary>
    class AnalogDataTransform : IDataTransform
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AnalogDataTransform()
        {
            // With _none, ApplyTransForm returns y unchanged whatever A, B and C hold.
            this.transformType = DataTransformType._none;
            this.A = 0f;
            this.B = 0f;
            this.C = 0f;
            // Zero as target means undefined, and CheckTransformListApplicable skips such entries.
            this.targetColumn = Database.Column.Zero;
        }

        /// <summary>
        /// Type of transform to apply
        /// </summary>
        public DataTransformType transformType { get; set; }

        /// <summary>
        /// transform parameter A
        /// </summary>
        public float A { get; set; }

        /// <summary>
        /// transform parameter B
        /// </summary>
        public float B { get; set; }

        /// <summary>
        /// transform parameter C, added for flexibility, currently not used
        /// </summary>
        public float C { get; set; }

        /// <summary>
        /// transform parameter x (lin only)
        /// </summary>
        public Database.Column x { get; set; }

        /// <summary>
        /// transform parameter y 
        /// </summary>
        public Database.Column y { get; set; }

        /// <summary>
        /// transform parameter z, added for flexibility, currentl not used
        /// </summary>
        public Database.Column z { get; set; }

        /// <summary>
        /// Target column for transform (required for the datatables used), zero = not defined
        /// </summary>
        public Database.Column targetColumn { get; set; }

        /// <summary>
        /// Set when the parameterst are applied to a column or set of columns
        /// </summary>
        public bool applied { get; set; }
    }
}
