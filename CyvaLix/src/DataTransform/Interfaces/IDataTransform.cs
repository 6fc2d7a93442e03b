using System;

namespace CyvaLix.DataTransform.Interfaces
{
    /// <summary>
    /// Contract for one transform configuration; the service reads the fields and writes applied.
    /// </summary>
    public interface IDataTransform
    {
        /// <summary>
        /// Type of transform to apply
        /// </summary>
        DataTransformType transformType { get; set; }

        /// <summary>
        /// transform parameter A
        /// </summary>
        float A { get; set;}


        /// <summary>
        /// transform parameter B
        /// </summary>
        float B { get; set; }

        /// <summary>
        /// transform parameter C, added for flexibility, currently not used
        /// </summary>
        float C { get; set; }

        /// <summary>
        /// transform parameter x (lin only)
        /// </summary>
        Database.Column x { get; set; }

        /// <summary>
        /// transform parameter y 
        /// </summary>
        Database.Column y { get; set; }

        /// <summary>
        /// transform parameter z, added for flexibility, currentl not used
        /// </summary>
        Database.Column z { get; set; }

        /// <summary>
        /// Target column for transform (required for the datatables used), zero = not defined
        /// </summary>
        Database.Column targetColumn { get; set; }

        /// <summary>
        /// Set when the parameterst are applied to a column or set of columns
        /// </summary>
        bool applied { get; set; }
    
    }
}
