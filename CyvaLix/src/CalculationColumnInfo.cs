using System;
using System.Linq;

namespace CyvaLix
{
    //Table info for Columns
    //Holds table field and unit, used by ColumnInfo 
    //Used to implement modularity, not all SQL columns are directly retrieved from separated columns

    public class CalculationColumnInfo
    {
        /// <summary>
        /// Order matters: Calculation reads values[i] as the value of SourceColums[i].
        /// </summary>
        public Database.Column[] SourceColums { get; set; }  //column(s) where the source data for the calcualtion comes from (e.g. Z1 and Z2 for Y1 and Y2)
        /// <summary>
        /// Takes the source values in SourceColums order and returns the single destination value.
        /// </summary>
        public Func<double[], double>Calculation; // calculation to be made
        public Database.Column DesitnationColumn { get; set; } //destination for the calculation    
    }

}
