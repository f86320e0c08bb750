/*
 * Exposes the bodiless public static methods of the dislin class to SMath as functions named with
 * a "dislin" prefix. Initialize builds TermsHandled by reflection and records in specnames each
 * method that takes a callback parameter. Initialize must run first, because both evaluation
 * methods only look up functions in TermsHandled. NumericEvaluation handles the methods without
 * callbacks and receives already evaluated numbers. ExpressionEvaluation handles the methods with
 * callbacks and receives unevaluated term arrays, so a surface expression can be stored in static
 * fields and evaluated by SurfunCB or SurfcpCB each time native code calls back during the
 * invocation. Both methods map a void result to 0 and a byte, int or float result to a real
 * number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace DISNet
{
    public static class Manager
    {
        /// <summary>
        /// The caller's store, saved just before the native call so that callbacks evaluate the
        /// expression with the caller's variables.
        /// </summary>
        private static Store _context;
        /// <summary>
        /// The whole term array of the callback argument, used as the expression body. It is
        /// replaced on each ExpressionEvaluation call that has a surface callback.
        /// </summary>
        private static Term[] _function;
        /// <summary>
        /// The terms that stand for the callback variables, in the order of the delegate's
        /// parameters: x, y and, for SurfcpCB, iopt.
        /// </summary>
        private static Term[] _args;
        /// <summary>
        /// The first error of a callback during the native call; it cannot cross the native frames,
        /// so it is thrown again once the call returns.
        /// </summary>
        private static Exception _error;

        /// <summary>
        /// The prefix put in front of each method name together with the standard decimal symbol.
        /// When it is empty, methods are published under their bare names.
        /// </summary>
        private static String _namespace = "dislin";
        /// <summary>
        /// Filled by GetTermInfo with the name of each method that has at least one callback
        /// parameter. A method may appear once for each such parameter. This list decides which of
        /// the two evaluation methods runs a function.
        /// </summary>
        private static List<String> specnames = new List<String>();

        public static TermInfo[] TermsHandled;

        /// <summary>
        /// Called by native code once for each point. It copies _function into a new list and
        /// replaces every term equal to the x or y variable with the terms of the numeric value,
        /// then preprocesses and calculates that list in _context. For example, with _args holding
        /// x and y and the call (2, 3), the expression x*y evaluates to 6.
        /// </summary>
        private static float SurfunCB(float x, float y)
        {
            Term[] _x = new TNumber(x).obj.ToTerms();
            Term[] _y = new TNumber(y).obj.ToTerms();
            Term x_ = _args[0];
            Term y_ = _args[1];

            int i;
            List<Term> list = new List<Term>();

            // A term equal to x_ is checked first, so if x_ and y_ are the same term, every
            // occurrence takes the x value.
            for (i = 0; i < _function.Length; i++)
            {
                var item = _function[i];
                if (item.Equals((object)x_)) list.AddRange(_x);
                else if (item.Equals((object)y_)) list.AddRange(_y);
                else list.Add(item);
            }

            try
            {
                return (float)Expression
                    .Calculate(Computation
                        .Preprocessing(Entry
                            .Create(list), _context), _context).obj.ToDouble();
            }
            catch (Exception ex)
            {
                // Only the first error is kept so that later failures do not hide its cause. NaN
                // is handed back because an exception cannot cross the native frames.
                _error = _error ?? ex;
                return float.NaN;
            }
        }

        /// <summary>
        /// Works like SurfunCB with a third variable: the integer iopt is wrapped as a number and
        /// replaces each term equal to the third callback variable.
        /// </summary>
        private static float SurfcpCB(float x, float y, int iopt)
        {
            Term[] _x = new TNumber(x).obj.ToTerms();
            Term[] _y = new TNumber(y).obj.ToTerms();
            Term[] _iopt = new TNumber(iopt).obj.ToTerms();
            Term x_ = _args[0];
            Term y_ = _args[1];
            Term iopt_ = _args[2];

            int i;
            List<Term> list = new List<Term>();

            for (i = 0; i < _function.Length; i++)
            {
                Term item = _function[i];
                if (item.Equals((object)x_)) list.AddRange(_x);
                else if (item.Equals((object)y_)) list.AddRange(_y);
                else if (item.Equals((object)iopt_)) list.AddRange(_iopt);
                else list.Add(item);
            }

            try
            {
                return (float)Expression
                    .Calculate(Computation
                        .Preprocessing(Entry
                            .Create(list), _context), _context).obj.ToDouble();
            }
            catch (Exception ex)
            {
                _error = _error ?? ex;
                return float.NaN;
            }
        }

        /// <summary>
        /// ExpressionEvaluation rejects these callback types before GetParameters runs, so these
        /// empty bodies only give GetParameters methods of the right signatures to wrap.
        /// </summary>
        private static void SetcbkCB(ref float x, ref float y)
        {// Callbacks are not supported
        }

        private static void WincbkCB(int id, int nx, int ny, int nw, int nh)
        {// Callbacks are not supported
        }

        private static void SwgcbkCB(int i)
        {// Callbacks are not supported
        }

        private static void Swgcb2CB(int i, int irow, int icol)
        {// Callbacks are not supported
        }

        private static void Swgcb3CB(int i, int ival)
        {// Callbacks are not supported
        }

        private static void PiecbkCB(int iseg, float xdat, float xper, ref int nrad, ref int noff, ref float a, ref int nvx, ref int nvy, ref int idrw, ref int iann)
        {// Callbacks are not supported
        }

        /// <summary>
        /// TermsHandled is emptied first and assigned the full array in one step at the end, so a
        /// reader never sees a half-built array.
        /// </summary>
        public static void Initialize()
        {
            TermsHandled = new TermInfo[] { };

            var terms = new List<TermInfo>();

            var dislin = typeof(dislin);

            // A method that GetTermInfo rejects, for example one with an unsupported parameter
            // type, is logged and left out, while the remaining methods are still registered.
            foreach (MethodInfo method in dislin.GetMethods().Where(method => method.IsExtern()))
            {
                try
                {
                    terms.Add(GetTermInfo(method));
                }
                catch (Exception ex)
                {
                    DISNet.Logger.LogError("[Manager.Initialize()] " + ex.Message);
                }
            }

            TermsHandled = terms.ToArray();
        }

        /// <summary>
        /// Each element of args holds the unevaluated terms of one argument. The method returns
        /// false for a root that is not a function and when no entry matches or every matching
        /// entry fails. It returns true after a successful native call that has set result.
        /// </summary>
        public static Boolean ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            if (root.Type != TermType.Function)
                return false;

            Type dislin = typeof(dislin);

            Boolean res = false;

            foreach (TermInfo h in TermsHandled)
            {
                // An entry matches only when both the text and the argument count are equal to
                // those of the root.
                Term item = new Term(h.Text, TermType.Function, h.ArgsCount);

                if (item.Equals(root))
                {
                    try
                    {
                        // Removes the prefix and the decimal symbol to recover the method name
                        // that reflection needs.
                        String name = !String.IsNullOrEmpty(_namespace) ?
                            item.Text.Replace(_namespace + GlobalProfile.DecimalSymbolStandard.ToString(), String.Empty) :
                            item.Text;

                        // A function without a callback parameter belongs to NumericEvaluation;
                        // this path returns true for it and leaves result unchanged.
                        if (!specnames.Contains(name))
                            return true;

                        MethodInfo method_ = dislin.GetMethod(name);
                        ParameterInfo[] parameters = method_.GetParameters();

                        // There is one slot for each argument. A callback slot stays null, because
                        // GetParameters builds the delegate without reading that slot.
                        var _args_ = new TNumber[args.GetLength(0)];

                        for (int i = 0; i < _args_.GetLength(0); i++)
                        {
                            Term[] terms = args[i];
                            // For a surface callback, the first two terms of the argument are
                            // taken as the x and y variable names, and the whole array is kept as
                            // the expression that the callback evaluates.
                            if (parameters[i].ParameterType == typeof(SurfunCB))
                            {
                                _args = new Term[] {
                                    args[i][0],
                                    args[i][1] };
                                _function = terms;
                            }
                            else if (parameters[i].ParameterType == typeof(SurfcpCB))
                            {
                                _args = new Term[] {
                                    args[i][0],
                                    args[i][1],
                                    args[i][2] };
                                _function = terms;
                            }
                            else if (
                                parameters[i].ParameterType == typeof(SetcbkCB) ||
                                parameters[i].ParameterType == typeof(WincbkCB) ||
                                parameters[i].ParameterType == typeof(SwgcbkCB) ||
                                parameters[i].ParameterType == typeof(Swgcb2CB) ||
                                parameters[i].ParameterType == typeof(Swgcb3CB) ||
                                parameters[i].ParameterType == typeof(PiecbkCB))
                            {
                                // The catch below logs this, and the loop then tries any further
                                // matching entry.
                                throw new NotSupportedException(String.Format("Not implemented: {0}", parameters[i].ParameterType));
                            }
                            else _args_[i] = Expression.Calculate(terms, context);
                        }

                        var _params_ = parameters != null ? new object[parameters.Length] : null;

                        GetParameters(parameters, _args_, ref _params_);

                        // These statics are set just before the native call so that callbacks made
                        // during it see this call's context. _error is cleared so that an error
                        // left from an earlier call is not thrown again.
                        _context = context;
                        _error = null;

                        var result_ = dislin.InvokeMember(name, BindingFlags.InvokeMethod
                                                              | BindingFlags.Static
                                                              | BindingFlags.Public, null, null, _params_);

                        // The callback error is raised here, after native code has returned, so
                        // that the catch below logs it and this entry counts as failed.
                        if (_error != null)
                            throw _error;

                        // A void result becomes 0 and a byte, int or float becomes a real number,
                        // so an int 5 turns into 5 + 0i. Any other return type throws and is
                        // logged.
                        if (method_.ReturnType == typeof(void))
                        {
                            result = new TComplex(0, 0).ToTerms();
                        }
                        else if (
                            method_.ReturnType == typeof(byte) ||
                            method_.ReturnType == typeof(int) ||
                            method_.ReturnType == typeof(float))
                        {
                            result = new TComplex(Convert.ToDouble(result_), 0).ToTerms();
                        }
                        else
                            throw new Exception(String.Format("Return type not supported: {0} {1}({2})", method_.Name, parameters.Length, method_.ReturnType));

                        res = true;
                    }
                    catch (Exception ex)
                    {
                        DISNet.Logger.LogError(String.Format("[Manager.NumericEvaluation()] {0}({1}) {2}", root.Text, root.ArgsCount, ex.Message));
                        // The loop moves on to the next entry with the same text and argument
                        // count.
                        continue;
                    }

                    // The loop stops at the first entry that succeeds.
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Here args are already evaluated numbers, one for each parameter position. A function
        /// with callbacks returns true without setting result, because ExpressionEvaluation handles
        /// it. Only the first matching entry is tried, and any failure is logged and reported as
        /// false.
        /// </summary>
        public static Boolean NumericEvaluation(
            Term value,
            TNumber[] args,
            ref TNumber result)
        {
            if (value.Type != TermType.Function)
                return false;

            Type dislin = typeof(dislin);

            foreach (TermInfo h in TermsHandled)
            {
                Term item = new Term(h.Text, TermType.Function, h.ArgsCount);

                if (item.Equals(value))
                {
                    Boolean res = false;

                    try
                    {
                        String name = !String.IsNullOrEmpty(_namespace) ?
                            item.Text.Replace(_namespace + GlobalProfile.DecimalSymbolStandard.ToString(), String.Empty) :
                            item.Text;

                        if (specnames.Contains(name))
                            return true;

                        MethodInfo method_ = dislin.GetMethod(name);
                        ParameterInfo[] parameters = method_.GetParameters();

                        // Arguments are read by parameter position, so the single placeholder
                        // argument of a parameterless method is never read.
                        object[] _args_ = new object[parameters.Length];

                        GetParameters(parameters, args, ref _args_);

                        var result_ = dislin.InvokeMember(name, BindingFlags.InvokeMethod
                                                               | BindingFlags.Static
                                                               | BindingFlags.Public, null, null, _args_);

                        if (method_.ReturnType == typeof(void))
                        {
                            result = new TComplex(0, 0);
                        }
                        else if (
                            method_.ReturnType == typeof(byte) ||
                            method_.ReturnType == typeof(int) ||
                            method_.ReturnType == typeof(float))
                        {
                            result = new TComplex(Convert.ToDouble(result_), 0);
                        }
                        else
                            throw new Exception(String.Format("Return type not supported: {0} {1}({2})", method_.Name, parameters.Length, method_.ReturnType));

                        res = true;
                    }
                    catch (Exception ex)
                    {
                        DISNet.Logger.LogError(String.Format("[Manager.NumericEvaluation()] {0}({1}) {2}", value.Text, value.ArgsCount, ex.Message));
                    }

                    return res;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps each native parameter type to an SMath argument section. Scalars and by-ref scalars
        /// of byte, short, int or float become real numbers. One-dimensional and three-dimensional
        /// arrays become column vectors, two-dimensional arrays become matrices, and String or
        /// StringBuilder become strings. A callback becomes a variable and marks the method in
        /// specnames. Any other type throws, and Initialize then drops the method.
        /// </summary>
        private static TermInfo GetTermInfo(MethodInfo method)
        {
            String description = String.Empty;
            var args = new List<ArgumentInfo>();

            ParameterInfo[] parameters = method.GetParameters();

            List<Type> _int = new List<Type>() {
                typeof(byte),
                typeof(short),
                typeof(int),
                typeof(float)
            };

            var strings = new List<Type>()
            {
                typeof(String),
                typeof(System.Text.StringBuilder)
            };

            var _intRef = _int.Select(t => t.MakeByRefType()).ToList();
            var _intArray1 = _int.Select(t => t.MakeArrayType()).ToList();
            var _intArray2 = _int.Select(t => t.MakeArrayType(2)).ToList();
            var _intArray3 = _int.Select(t => t.MakeArrayType(3)).ToList();

            List<Type> callbacks = new List<Type>() {
                typeof(SurfunCB),
                typeof(SurfcpCB),
                typeof(SetcbkCB),
                typeof(WincbkCB),
                typeof(SwgcbkCB),
                typeof(Swgcb2CB),
                typeof(Swgcb3CB),
                typeof(PiecbkCB) };

            foreach (var parameter in parameters)
            {
                if (_int.Contains(parameter.ParameterType))
                {
                    args.Add(new ArgumentInfo(ArgumentSections.RealNumber));
                }
                else if (_intRef.Contains(parameter.ParameterType))
                {
                    args.Add(new ArgumentInfo(ArgumentSections.RealNumber));
                }
                else if (_intArray1.Contains(parameter.ParameterType))
                {
                    args.Add(new ArgumentInfo(ArgumentSections.ColumnVector));
                }
                else if (_intArray2.Contains(parameter.ParameterType))
                {
                    args.Add(new ArgumentInfo(ArgumentSections.Matrix));
                }
                else if (_intArray3.Contains(parameter.ParameterType))
                {
                    args.Add(new ArgumentInfo(ArgumentSections.ColumnVector));
                }
                else if (strings.Contains(parameter.ParameterType))
                {
                    args.Add(new ArgumentInfo(ArgumentSections.String));
                }
                else if (callbacks.Contains(parameter.ParameterType))
                {
                    args.Add(new ArgumentInfo(ArgumentSections.Variable));
                    specnames.Add(method.Name);
                }
                else throw new Exception(String.Format("Unsupported parameter type: {0}, {1}", method.Name, parameter.ParameterType));
            }

            // A parameterless method still gets one real-number argument, so SMath calls it with
            // one dummy value, which GetParameters never reads because parameters is empty.
            if (parameters.Length == 0)
                args.Add(new ArgumentInfo(ArgumentSections.RealNumber));

            // With the default prefix, a method M is published as "dislin", then the standard
            // decimal symbol, then "M". The evaluation methods strip this prefix again.
            return new TermInfo(!String.IsNullOrEmpty(_namespace) ?
                String.Format("{0}{1}{2}", _namespace, GlobalProfile.DecimalSymbolStandard, method.Name) :
                method.Name,
                TermType.Function,
                description,
                FunctionSections.Unknown, true, args.ToArray());
        }

        /// <summary>
        /// Converts the SMath arguments into objects of the exact parameter types, by position, for
        /// InvokeMember. objs must hold at least parameters.Length slots. Callback parameters get
        /// delegates over the static handlers above and do not read args.
        /// </summary>
        private static void GetParameters(
            ParameterInfo[] parameters,
            TNumber[] args,
            ref object[] objs)
        {
            List<Type> _int = new List<Type>()
            {
                typeof(byte),
                typeof(short),
                typeof(int),
                typeof(float)
            };

            var strings = new List<Type>()
            {
                typeof(String),
                typeof(System.Text.StringBuilder)
            };

            var _intRef = _int.Select(t => t.MakeByRefType()).ToList();
            var _intArray1 = _int.Select(t => t.MakeArrayType()).ToList();
            var _intArray2 = _int.Select(t => t.MakeArrayType(2)).ToList();
            var _intArray3 = _int.Select(t => t.MakeArrayType(3)).ToList();

            for (int i = 0; i < parameters.Length; i++)
            {
                var param = parameters[i];

                if (_int.Contains(param.ParameterType))
                {
                    // The value passes through double and Convert.ChangeType, which rounds to an
                    // integer type: 2.7 becomes 3, and 2.5 becomes 2 because halves go to the even
                    // number.
                    objs[i] = Convert.ChangeType(args[i].obj.ToDouble(), param.ParameterType);
                }
                else if (_intRef.Contains(param.ParameterType))
                {
                    // A by-ref parameter is given a boxed value of its element type, converted in
                    // the same way as a plain scalar.
                    objs[i] = Convert.ChangeType(args[i].obj.ToDouble(), param.ParameterType.GetElementType());
                }
                else if (strings.Contains(param.ParameterType))
                {
                    // The text of a string argument includes its quotes, which are removed, so
                    // "abc" in quotes becomes abc. The UTF-8 bytes are then decoded with
                    // Encoding.Default, so each non-ASCII character can become several characters.
                    var text = ((TDouble)args[i].obj).Text;
                    text = text.Replace("\"", "");
                    text = System.Text.Encoding.Default.GetString(
                        System.Text.Encoding.UTF8.GetBytes(text));
                    objs[i] = param.ParameterType == typeof(String) ? (object)text : new System.Text.StringBuilder(text);
                }
                else if (_intArray1.Contains(param.ParameterType))
                {
                    // OfType walks the two-dimensional unit array row by row and skips any cell
                    // that is not a TNumber. A 3×1 vector gives three elements, and a 2×2 matrix
                    // gives four elements in row order.
                    var _args = ((TMatrix)args[i]).unit.OfType<TNumber>()
                        .Select(x => x.obj.ToDouble())
                        .Select(x => Convert.ChangeType(x, param.ParameterType.GetElementType()))
                        .ToArray();
                    var vector = Array.CreateInstance(param.ParameterType.GetElementType(), _args.Length);
                    for (int j = 0; j < _args.Length; j++)
                        vector.SetValue(_args[j], j);
                    objs[i] = vector;
                }
                else if (_intArray2.Contains(param.ParameterType))
                {
                    // The values are copied one cell at a time into an array of the element type
                    // with the same height and width, converting each cell as a scalar is
                    // converted.
                    var m = (TMatrix)args[i];
                    var height = m.unit.GetLength(0);
                    var width = m.unit.GetLength(1);
                    var array = Array.CreateInstance(param.ParameterType.GetElementType(), height, width);
                    for (int j = 0; j < height; j++)
                    {
                        for (int l = 0; l < width; l++)
                        {
                            object el = Convert.ChangeType(m.unit[j, l].obj.ToDouble(), param.ParameterType.GetElementType());
                            array.SetValue(el, j, l);
                        }
                    }
                    objs[i] = array;
                }
                else if (param.ParameterType == typeof(SurfunCB))
                {
                    // The delegate depends on the _context, _function and _args that
                    // ExpressionEvaluation has set before the call.
                    objs[i] = new SurfunCB(SurfunCB);
                }
                else if (param.ParameterType == typeof(SurfcpCB))
                {
                    objs[i] = new SurfcpCB(SurfcpCB);
                }
                else if (param.ParameterType == typeof(SetcbkCB))
                {
                    objs[i] = new SetcbkCB(SetcbkCB);
                }
                else if (param.ParameterType == typeof(WincbkCB))
                {
                    objs[i] = new WincbkCB(WincbkCB);
                }
                else if (param.ParameterType == typeof(SwgcbkCB))
                {
                    objs[i] = new SwgcbkCB(SwgcbkCB);
                }
                else if (param.ParameterType == typeof(Swgcb2CB))
                {
                    objs[i] = new Swgcb2CB(Swgcb2CB);
                }
                else if (param.ParameterType == typeof(Swgcb3CB))
                {
                    objs[i] = new Swgcb3CB(Swgcb3CB);
                }
                else if (param.ParameterType == typeof(PiecbkCB))
                {
                    objs[i] = new PiecbkCB(PiecbkCB);
                }
                else throw new Exception(String.Format("Unsupported parameter type: {0}", param.ParameterType));
            }
        }
    }

    /// <summary>
    /// These signatures define the native callback types. GetTermInfo, GetParameters and
    /// ExpressionEvaluation compare against them by type identity, so a new callback type has to be
    /// added to all three places.
    /// </summary>
    public delegate float SurfunCB(float x, float y);
    public delegate float SurfcpCB(float x, float y, Int32 iopt);
    public delegate void WincbkCB(Int32 id, Int32 nx, Int32 ny, Int32 nw, Int32 nh); // simper callbacks
    public delegate void SwgcbkCB(Int32 i);
    public delegate void Swgcb2CB(Int32 i, Int32 irow, Int32 icol);
    public delegate void Swgcb3CB(Int32 i, Int32 ival);
    public delegate void SetcbkCB(ref float x, ref float y); // complex callbacks
    public delegate void PiecbkCB(Int32 iseg, float xdat, float xper, ref Int32 nrad, ref Int32 noff,
                                  ref float a, ref Int32 nvx, ref Int32 nvy, ref Int32 idrw, ref Int32 iann);
}
