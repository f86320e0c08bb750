using System;
using System.Linq;

using DISNet;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace Worksheet
{
    /// <summary>
    /// Does the host's part: loads the plug-in, defines a worksheet's variables and functions, and
    /// evaluates calls of dislin.&lt;routine&gt; through the plug-in, printing each result.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (IPluginHandleEvaluation plugin = new Plugin())
            {
                plugin.Initialize();
                Console.WriteLine("{0} functions:", plugin.TermsHandled.Length);
                foreach (TermInfo info in plugin.TermsHandled)
                    Console.WriteLine("  {0} ({1} arguments)", info.Text, info.ArgsCount);

                var store = new Store();
                store.AddVariable("X", Matrix(new double[,] { { 1 }, { 2 }, { 3 } }));
                store.AddVariable("Y", Matrix(new double[,] { { 1 }, { 4 }, { 9 } }));
                store.AddVariable("Z", Matrix(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }));
                store.AddFunction("f", new String[] { "x", "y" }, Postfix("x y * 1 +"));
                store.AddFunction("g", new String[] { "x", "y", "i" }, Postfix("x y i * +"));

                Evaluate(plugin, store, "metafl", "\"cons\"");
                Evaluate(plugin, store, "disini", "0");
                Evaluate(plugin, store, "graf", "0", "3", "0", "1", "0", "9", "0", "3");
                Evaluate(plugin, store, "curve", "X", "Y", "3");
                Evaluate(plugin, store, "crvmat", "Z", "2", "3", "1", "1");
                Evaluate(plugin, store, "surfun", "x y f/2", "3", "0.5", "2", "1");
                Evaluate(plugin, store, "surfcp", "x y i g/3", "0", "1", "0.5", "0", "1", "1");
                Evaluate(plugin, store, "trmlen", "\"abc  \"");
                Evaluate(plugin, store, "getpag", "0", "0");
                Evaluate(plugin, store, "setcbk", "x", "\"user\"");
                Evaluate(plugin, store, "disfin", "0");
            }

            Console.WriteLine("log: {0}", Logger.LogFile);
        }

        /// <summary>
        /// Evaluates dislin.name(args) as the host does: ExpressionEvaluation first; where that
        /// leaves the result unset, each argument is evaluated and the call goes to
        /// NumericEvaluation. An argument without a value prints its error instead.
        /// </summary>
        private static void Evaluate(IPluginHandleEvaluation plugin, Store store, String name, params String[] args)
        {
            var root = new Term("dislin." + name, TermType.Function, args.Length);
            Term[][] terms = args.Select(Postfix).ToArray();
            String call = String.Format("{0}({1})", root.Text, String.Join(", ", args));

            Term[] result = null;
            plugin.ExpressionEvaluation(root, terms, ref store, ref result);
            if (result == null)
            {
                var values = new TNumber[terms.Length];
                try
                {
                    for (int i = 0; i < terms.Length; i++)
                        values[i] = Expression.Calculate(terms[i], store);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: {1}", call, ex.Message);
                    return;
                }

                TNumber number = null;
                plugin.NumericEvaluation(root, values, ref number);
                result = number == null ? null : number.ToTerms();
            }

            Console.WriteLine("{0} = {1}", call, result == null ? "no result" : String.Join(" ", result.Select(t => t.Text)));
        }

        /// <summary>
        /// Reads an expression written in postfix with its tokens apart: a double-quoted string
        /// stands alone, "name/n" calls a function of n arguments, + - * / ^ are binary operators,
        /// and the rest are operands.
        /// </summary>
        private static Term[] Postfix(String text)
        {
            if (text.StartsWith("\""))
                return new Term[] { new Term(text, TermType.Operand, 0) };

            return text.Split(' ').Select(token =>
                token.Length > 1 && token.Contains('/') ? new Term(token.Split('/')[0], TermType.Function, int.Parse(token.Split('/')[1])) :
                "+-*/^".Contains(token) ? new Term(token, TermType.Operator, 2) :
                new Term(token, TermType.Operand, 0)).ToArray();
        }

        private static TMatrix Matrix(double[,] values)
        {
            var unit = new TNumber[values.GetLength(0), values.GetLength(1)];
            for (int i = 0; i < values.GetLength(0); i++)
                for (int j = 0; j < values.GetLength(1); j++)
                    unit[i, j] = new TNumber(values[i, j]);
            return new TMatrix(unit);
        }
    }
}
