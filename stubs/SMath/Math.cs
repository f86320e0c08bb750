// Stand-in for SMath Studio's plug-in API, namespace SMath.Math: the worksheet's definitions and
// a small evaluator of postfix expressions over them, real-valued.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SMath.Manager;
using SMath.Math.Numeric;

namespace SMath.Math
{
    /// <summary>
    /// The definitions of a worksheet: variables, and user functions with their parameter names
    /// and body terms.
    /// </summary>
    public class Store
    {
        internal readonly Dictionary<String, TNumber> Variables = new Dictionary<String, TNumber>();

        internal readonly Dictionary<(String, int), (String[] Parameters, Term[] Body)> Functions =
            new Dictionary<(String, int), (String[], Term[])>();

        /// <summary>
        /// Defines a variable, as "name := value" does on a worksheet; the value may be a vector
        /// or a matrix.
        /// </summary>
        public void AddVariable(String name, TNumber value)
        {
            Variables[name] = value;
        }

        /// <summary>
        /// Defines a function, as "name(parameters) := body" does on a worksheet; the body is in
        /// postfix terms.
        /// </summary>
        public void AddFunction(String name, String[] parameters, Term[] body)
        {
            Functions[(name, parameters.Length)] = (parameters, body);
        }
    }

    /// <summary>
    /// The terms of one worksheet expression.
    /// </summary>
    public class Entry
    {
        internal Term[] Terms { get; private set; }

        /// <summary>
        /// An entry of the given terms.
        /// </summary>
        public static Entry Create(IEnumerable<Term> terms)
        {
            return new Entry { Terms = terms.ToArray() };
        }
    }

    /// <summary>
    /// Prepares an entry for evaluation.
    /// </summary>
    public static class Computation
    {
        /// <summary>
        /// Hands back the entry's terms: the stand-in's expressions need no rewriting.
        /// </summary>
        public static Term[] Preprocessing(Entry entry, Store context)
        {
            return entry.Terms;
        }
    }

    /// <summary>
    /// Evaluates postfix terms: number literals, double-quoted strings, variables, the operators
    /// + - * / ^ and unary -, and the store's functions. Anything else throws.
    /// </summary>
    public static class Expression
    {
        /// <summary>
        /// The value of the postfix terms, with the context's definitions.
        /// </summary>
        public static TNumber Calculate(Term[] terms, Store context)
        {
            return Calculate(terms, context, new Dictionary<String, TNumber>());
        }

        /// <summary>
        /// Evaluates with the parameters of the function being called bound in locals.
        /// </summary>
        private static TNumber Calculate(Term[] terms, Store context, Dictionary<String, TNumber> locals)
        {
            var stack = new Stack<TNumber>();
            foreach (Term term in terms)
            {
                if (term.Type == TermType.Operand)
                {
                    stack.Push(Operand(term.Text, context, locals));
                    continue;
                }

                var args = new TNumber[term.ArgsCount];
                for (int i = args.Length - 1; i >= 0; i--)
                    args[i] = stack.Pop();

                stack.Push(term.Type == TermType.Operator ? Operator(term.Text, args) : Call(term.Text, args, context));
            }

            if (stack.Count != 1)
                throw new ArgumentException("Incomplete expression");

            return stack.Pop();
        }

        private static TNumber Operand(String text, Store context, Dictionary<String, TNumber> locals)
        {
            double number;
            TNumber value;

            if (text.StartsWith("\""))
                return new TNumber(new TDouble(text));
            if (Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return new TNumber(number);
            if (locals.TryGetValue(text, out value) || context.Variables.TryGetValue(text, out value))
                return value;

            throw new ArgumentException(String.Format("{0} - this variable is not defined", text));
        }

        /// <summary>
        /// Applies an operator to its operands; the case is the operator and its operand count.
        /// </summary>
        private static TNumber Operator(String text, TNumber[] args)
        {
            double a = args[0].obj.ToDouble();
            double b = args.Length > 1 ? args[1].obj.ToDouble() : 0;

            switch (text + args.Length)
            {
                case "-1":
                    return new TNumber(-a);
                case "+2":
                    return new TNumber(a + b);
                case "-2":
                    return new TNumber(a - b);
                case "*2":
                    return new TNumber(a * b);
                case "/2":
                    return new TNumber(a / b);
                case "^2":
                    return new TNumber(System.Math.Pow(a, b));
            }

            throw new ArgumentException(String.Format("{0} - this operator is not defined for {1} operands", text, args.Length));
        }

        /// <summary>
        /// Calls the store's function of that name and argument count, its parameters bound to the
        /// evaluated arguments.
        /// </summary>
        private static TNumber Call(String name, TNumber[] args, Store context)
        {
            (String[] Parameters, Term[] Body) function;
            if (!context.Functions.TryGetValue((name, args.Length), out function))
                throw new ArgumentException(String.Format("{0}({1}) - this function is not defined", name, args.Length));

            var locals = new Dictionary<String, TNumber>();
            for (int i = 0; i < args.Length; i++)
                locals[function.Parameters[i]] = args[i];

            return Calculate(function.Body, context, locals);
        }
    }
}
