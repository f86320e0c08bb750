/*
 * Tests drive the plug-in only through IPluginHandleEvaluation, as a host would, and check the
 * trace that the native side writes and the log of refused or failed calls. xUnit makes a new
 * instance for each test, so each test gets its own initialized Plugin, Store and trace file.
 * Traced wraps a test's calls in setfil, disini and disfin, so the trace lands in the temp file.
 * The helpers at the end build the argument terms and values.
 */
using System;
using System.IO;
using System.Linq;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Xunit;

namespace DISNet.Tests
{
    /// <summary>
    /// One test a job, through the plug-in as the host uses it. Manager's state and the native
    /// stand-in are one per process, so the tests stay in this one class and run one at a time.
    /// </summary>
    public class PluginTests : IDisposable
    {
        private readonly IPluginHandleEvaluation _plugin = new Plugin();
        /// <summary>
        /// Traced passes this file to setfil, and Dispose deletes it.
        /// </summary>
        private readonly String _trace = Path.GetTempFileName();
        /// <summary>
        /// Tests read this file after a refused or failed call.
        /// </summary>
        private readonly String _log = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "log.txt");
        /// <summary>
        /// Not readonly, because both hooks take the store by ref.
        /// </summary>
        private Store _store = new Store();

        public PluginTests()
        {
            _plugin.Initialize();
            // Deleting the log here means any text a test reads from it comes from that test's own
            // calls.
            File.Delete(_log);
        }

        public void Dispose()
        {
            File.Delete(_trace);
            _plugin.Dispose();
        }

        [Fact]
        public void Initialize_TableHoldsEachRoutineWithItsArgumentCount()
        {
            Assert.Equal(
                "metafl 1, setfil 1, disini 1, disfin 1, graf 8, curve 3, crvmat 5, surfun 5, surfcp 7, setcbk 2, trmlen 1, getpag 2, dwgtxt 2",
                String.Join(", ", _plugin.TermsHandled.Select(t => t.Text.Replace("dislin.", "") + " " + t.ArgsCount)));
            TNumber result = null;
            // Without the dislin. prefix the name is expected to be refused.
            Assert.False(_plugin.NumericEvaluation(new Term("trmlen", TermType.Function, 1), new[] { Text("a") }, ref result));
        }

        [Fact]
        public void PlainRoutines_RunWithConvertedArguments()
        {
            String[] trace = Traced(() =>
            {
                // trmlen counts "ab  " without its trailing blanks: 4 − 2 = 2.
                Assert.Equal(2, Numeric("trmlen", Text("ab  ")));
                // Matrix(1, 1, 2) is the column [1; 2]. The trace pairs x with y, one point per
                // line: "1 3", "2 4".
                Assert.Equal(0, Numeric("curve", Matrix(1, 1, 2), Matrix(1, 3, 4), new TNumber(2)));
                // Matrix(2, 1, 2, 3, 4) is 2×2 with rows {1, 2} and {3, 4}, followed by ixdim,
                // iydim, ixpts and iypts.
                Assert.Equal(0, Numeric("crvmat", new TNumber[] { Matrix(2, 1, 2, 3, 4) }.Concat(Numbers(2, 2, 1, 1)).ToArray()));
                Assert.Equal(0, Numeric("getpag", Numbers(0, 0)));
                Assert.Equal(0, Numeric("dwgtxt", Text("name"), Text("abc")));
            });

            // The trace has no line for setfil. It starts at disini and ends at disfin, with each
            // routine's lines in call order.
            Assert.Equal(new[] { "disini", "trmlen ab  ", "curve 2", "1 3", "2 4", "crvmat 2 2 1 1", "1 2", "3 4", "getpag 2970 2100", "dwgtxt name abc", "disfin" }, trace);
        }

        [Fact]
        public void CallbackRoutines_PlotTheWorksheetFunction()
        {
            _store.AddFunction("f", new[] { "x", "y" }, Postfix("x", "y", "*", "1", "+"));
            _store.AddFunction("g", new[] { "x", "y", "i" }, Postfix("x", "y", "i", "*", "+"));

            String[] trace = Traced(() =>
            {
                Numeric("graf", Numbers(1, 9, 1, 1, 2, 9, 2, 1));
                // graf set the grid origin to xa = 1, ya = 2. With ixpts = 2 and xdel = 0.5, the
                // grid points are x = 1 and x = 1.5 at y = 2. f = x·y + 1 gives 3 and 4, which
                // appear as "1 2 3" and "1.5 2 4".
                Assert.Equal("0", Symbolic("surfun", Call("f", "x", "y"), 2, 0.5, 1, 1)[0].Text);
                // At t = 1 and p = 2, g = x + y·i for i = 1, 2, 3 gives 3, 5 and 7.
                Assert.Equal("0", Symbolic("surfcp", Call("g", "x", "y", "i"), 1, 1, 1, 2, 2, 1)[0].Text);
            });

            Assert.Equal(new[] { "disini", "graf 1 9 1 1 2 9 2 1", "surfun 2 0.5 1 1", "1 2 3", "1.5 2 4", "surfcp 1 1 1 2 2 1", "3 5 7", "disfin" }, trace);
        }

        [Fact]
        public void EachRoutineRunsThroughOneHookOnly()
        {
            Term[] terms = null;
            // trmlen is claimed here (true) but the terms stay null, so the host goes on to
            // NumericEvaluation.
            Assert.True(_plugin.ExpressionEvaluation(Function("trmlen", 1), new[] { Postfix("\"a\"") }, ref _store, ref terms));
            Assert.Null(terms);
            Assert.False(_plugin.ExpressionEvaluation(new Term("dislin.trmlen", TermType.Operand, 1), new[] { Postfix("\"a\"") }, ref _store, ref terms));
            Assert.False(_plugin.ExpressionEvaluation(new Term("trmlen", TermType.Function, 1), new[] { Postfix("\"a\"") }, ref _store, ref terms));

            TNumber number = null;
            // The reverse holds for surfun: NumericEvaluation claims it but leaves the number
            // null.
            Assert.True(_plugin.NumericEvaluation(Function("surfun", 5), Numbers(0, 1, 1, 1, 1), ref number));
            Assert.Null(number);
        }

        [Fact]
        public void RefusedAndFailedCalls_AreLogged()
        {
            Term[] result = null;
            // setcbk is refused and logged as not implemented.
            Assert.False(_plugin.ExpressionEvaluation(Function("setcbk", 2), new[] { Postfix("x"), Postfix("\"user\"") }, ref _store, ref result));
            Assert.Null(result);
            Assert.Contains("dislin.setcbk(2) Not implemented", File.ReadAllText(_log));

            // This test's store has no f, so evaluating the callback fails. The log shows the
            // evaluator's message after the routine's name and argument count.
            Assert.False(_plugin.ExpressionEvaluation(Function("surfun", 5), new[] { Call("f", "x", "y") }.Concat(Numbers(1, 1, 1, 1).Select(n => n.ToTerms())).ToArray(), ref _store, ref result));
            Assert.Contains("dislin.surfun(5) f(2) - this function is not defined", File.ReadAllText(_log));

            TNumber number = null;
            // A number where curve expects an array is expected to fail and be logged.
            Assert.False(_plugin.NumericEvaluation(Function("curve", 3), new[] { new TNumber(1), Matrix(1, 1), new TNumber(1) }, ref number));
            Assert.Contains("dislin.curve(3)", File.ReadAllText(_log));
        }

        /// <summary>
        /// Runs the calls between setfil, disini and disfin, and gives back the trace that the
        /// native side wrote.
        /// </summary>
        private String[] Traced(Action calls)
        {
            Numeric("setfil", Text(_trace));
            Numeric("disini", new TNumber(0));
            calls();
            Numeric("disfin", new TNumber(0));
            // The file is read after disfin, which closes it.
            return File.ReadAllLines(_trace);
        }

        private double Numeric(String name, params TNumber[] args)
        {
            TNumber result = null;
            Assert.True(_plugin.NumericEvaluation(Function(name, args.Length), args, ref result));
            // A null result would throw here, so a call that is claimed must also set a number.
            return result.obj.ToDouble();
        }

        /// <summary>
        /// Calls a routine whose first argument is a worksheet function, the rest numbers.
        /// </summary>
        private Term[] Symbolic(String name, Term[] function, params double[] numbers)
        {
            // Each number becomes a single operand term after the function's terms.
            Term[][] args = new[] { function }.Concat(numbers.Select(n => new TNumber(n).ToTerms())).ToArray();
            Term[] result = null;
            Assert.True(_plugin.ExpressionEvaluation(Function(name, args.Length), args, ref _store, ref result));
            return result;
        }

        private static Term Function(String name, int argsCount)
        {
            return new Term("dislin." + name, TermType.Function, argsCount);
        }

        /// <summary>
        /// Postfix terms: + and * are binary operators, the rest operands.
        /// </summary>
        private static Term[] Postfix(params String[] texts)
        {
            return texts.Select(text => text == "+" || text == "*" ? new Term(text, TermType.Operator, 2) : new Term(text, TermType.Operand, 0)).ToArray();
        }

        /// <summary>
        /// The terms of a call of the store's function on the named operands.
        /// </summary>
        private static Term[] Call(String function, params String[] operands)
        {
            // For example, Call("f", "x", "y") gives x y f, where f takes 2 arguments.
            return Postfix(operands).Append(new Term(function, TermType.Function, operands.Length)).ToArray();
        }

        private static TNumber[] Numbers(params double[] values)
        {
            return values.Select(v => new TNumber(v)).ToArray();
        }

        private static TNumber Text(String text)
        {
            return new TNumber(new TDouble("\"" + text + "\""));
        }

        /// <summary>
        /// A matrix of the given number of columns, its values row by row.
        /// </summary>
        private static TMatrix Matrix(int columns, params double[] values)
        {
            // The row count is values.Length / columns, so 4 values in 2 columns give a 2×2
            // matrix.
            var unit = new TNumber[values.Length / columns, columns];
            for (int i = 0; i < values.Length; i++)
                unit[i / columns, i % columns] = new TNumber(values[i]);
            return new TMatrix(unit);
        }
    }
}
