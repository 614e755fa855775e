/*
 * Holds a record of mostly string-formatted dimension fields, nested inside DimClass, with no
 * behaviour of its own.
 */
using System;

namespace Types
{
    // Helper class for the contex-diagram result messages
    public class DimClass
    {

        /// <summary>
        /// Every member starts as null, false or 0 until a caller fills it; Criticity is the only
        /// numeric member.
        /// </summary>
        public class localMyDimension_ToString
        {
            public string PcDmisUnicodeSymbol;
            public bool IsComment;
            public bool IsDimensionInTolerance;
            public string OOT;


            public String Name { get; set; }
            public String Axis { get; set; }
            public String AxisRaw { get; set; }
            public String NameAxisDimension { get; set; }
            public String Nominal { get; set; }
            public String UpperTolerance { get; set; }
            public String LowerTolerance { get; set; }
            public String Measured { get; set; }
            public Int32 Criticity { get; set; }
            public String deviation { get; set; }
            public String asciiDeviation { get; set; }
            public string strDebug { get; set; }
        }
    }
}
