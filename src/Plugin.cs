using System;

using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace DISNet
{
    /// <summary>
    /// The class that the host loads: hands each call on to Manager.
    /// </summary>
    public class Plugin : IPluginHandleEvaluation
    {
        /// <summary>
        /// The function table that Initialize built.
        /// </summary>
        public TermInfo[] TermsHandled
        {
            get
            {
                return Manager.TermsHandled;
            }
        }

        /// <summary>
        /// Builds the function table.
        /// </summary>
        public void Initialize()
        {
            Manager.Initialize();
        }

        /// <summary>
        /// Runs a routine that takes a worksheet function.
        /// </summary>
        public Boolean ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            return Manager.ExpressionEvaluation(root, args, ref context, ref result);
        }

        /// <summary>
        /// Runs a plain routine on the evaluated arguments.
        /// </summary>
        public Boolean NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return Manager.NumericEvaluation(value, args, ref result);
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
