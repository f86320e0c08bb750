// Stand-in for SMath Studio's plug-in API, namespace SMath.Math.Numeric: the worksheet's values.
// The stand-in's evaluator is real-valued; a string is a value too, as on a worksheet.
using System;
using System.Globalization;

using SMath.Manager;

namespace SMath.Math.Numeric
{
    /// <summary>
    /// A worksheet value: a real number or a string, held in obj.
    /// </summary>
    public class TNumber
    {
        public TDouble obj;

        public TNumber(double value) : this(new TDouble(value))
        {
        }

        public TNumber(TDouble value)
        {
            obj = value;
        }

        /// <summary>
        /// The value as the terms of an expression.
        /// </summary>
        public Term[] ToTerms()
        {
            return obj.ToTerms();
        }
    }

    /// <summary>
    /// A real number or a string, kept as its text: a number in invariant round-trip form, a
    /// string with its double quotes.
    /// </summary>
    public class TDouble
    {
        public TDouble(double value) : this(value.ToString("R", CultureInfo.InvariantCulture))
        {
        }

        public TDouble(String text)
        {
            Text = text;
        }

        public String Text { get; private set; }

        /// <summary>
        /// The number; a string throws FormatException.
        /// </summary>
        public double ToDouble()
        {
            return Double.Parse(Text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as one operand term.
        /// </summary>
        public Term[] ToTerms()
        {
            return new Term[] { new Term(Text, TermType.Operand, 0) };
        }
    }

    /// <summary>
    /// A complex number; the real-valued stand-in keeps the real part only.
    /// </summary>
    public class TComplex : TNumber
    {
        public TComplex(double re, double im) : base(re)
        {
        }
    }

    /// <summary>
    /// A vector or matrix of values; a column vector is n×1.
    /// </summary>
    public class TMatrix : TNumber
    {
        public TNumber[,] unit;

        public TMatrix(TNumber[,] unit) : base((TDouble)null)
        {
            this.unit = unit;
        }
    }
}
