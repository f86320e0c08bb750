// Stand-in for SMath Studio's plug-in API, namespace SMath.Manager: the terms of a worksheet
// expression, the function table entries that a plug-in offers, and the interface that the host
// calls on a plug-in. Only what the plug-in, the example and the tests use.
using System;

namespace SMath.Manager
{
    /// <summary>
    /// Kinds of term in a postfix worksheet expression.
    /// </summary>
    public enum TermType
    {
        Operand,
        Operator,
        Function
    }

    /// <summary>
    /// Kinds of function in the host's function list.
    /// </summary>
    public enum FunctionSections
    {
        Unknown
    }

    /// <summary>
    /// Kinds of value that a function argument takes.
    /// </summary>
    public enum ArgumentSections
    {
        RealNumber,
        ColumnVector,
        Matrix,
        String,
        Variable
    }

    /// <summary>
    /// One token of a postfix expression: a literal or a name, an operator, or a function call
    /// with the number of arguments that it takes from the stack.
    /// </summary>
    public class Term
    {
        public Term(String text, TermType type, int argsCount)
        {
            Text = text;
            Type = type;
            ArgsCount = argsCount;
        }

        public String Text { get; private set; }

        public TermType Type { get; private set; }

        public int ArgsCount { get; private set; }

        /// <summary>
        /// Terms are equal when text, type and argument count all are.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            Term other = obj as Term;
            return other != null && other.Text == Text && other.Type == Type && other.ArgsCount == ArgsCount;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Text, Type, ArgsCount);
        }
    }

    /// <summary>
    /// The kind of value that one function argument takes.
    /// </summary>
    public class ArgumentInfo
    {
        public ArgumentInfo(ArgumentSections section)
        {
            Section = section;
        }

        public ArgumentSections Section { get; private set; }
    }

    /// <summary>
    /// One entry of a plug-in's function table. Only the name and the arguments are kept: nothing
    /// here shows the type, description, section or visibility.
    /// </summary>
    public class TermInfo
    {
        public TermInfo(String text, TermType type, String description, FunctionSections section, Boolean visible, params ArgumentInfo[] arguments)
        {
            Text = text;
            Arguments = arguments;
        }

        public String Text { get; private set; }

        public ArgumentInfo[] Arguments { get; private set; }

        /// <summary>
        /// The number of arguments that the function takes.
        /// </summary>
        public int ArgsCount
        {
            get
            {
                return Arguments.Length;
            }
        }
    }

    /// <summary>
    /// The host's settings that plug-ins read.
    /// </summary>
    public static class GlobalProfile
    {
        /// <summary>
        /// The decimal symbol that joins a namespace and a name, as in "dislin.surfun".
        /// </summary>
        public static readonly char DecimalSymbolStandard = '.';
    }

    /// <summary>
    /// What the host calls on a plug-in that evaluates functions: Initialize once, then, for each
    /// function call, ExpressionEvaluation on the argument terms and, where that leaves the result
    /// unset, NumericEvaluation on the evaluated arguments.
    /// </summary>
    public interface IPluginHandleEvaluation : IDisposable
    {
        TermInfo[] TermsHandled { get; }

        void Initialize();

        Boolean ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result);

        Boolean NumericEvaluation(Term value, SMath.Math.Numeric.TNumber[] args, ref SMath.Math.Numeric.TNumber result);
    }
}
